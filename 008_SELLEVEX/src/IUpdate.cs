namespace SELLEVEX
{
    /// <summary>Представляет обновление.</summary>
    public interface IUpdate
    {
        /// <summary>Обновление.</summary>
        void Update();
    }
}
