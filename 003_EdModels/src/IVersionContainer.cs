/*
 * Holds a version's major and minor numbers for the comparison extensions.
 */
namespace EdModels
{
    public interface IVersionContainer
    {
        int Major { get; set; }
        int Minor { get; set; }
    }
}
