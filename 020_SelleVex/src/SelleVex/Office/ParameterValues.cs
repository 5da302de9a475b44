/*
 * Shared string constants for the values Left, Center and Right.
 */
namespace SelleVex.Office {
    public static class ParameterValues {

        public const string LEFT = "Left";
        public const string CENTER = "Center";
        public const string RIGHT = "Right";
    }
}
