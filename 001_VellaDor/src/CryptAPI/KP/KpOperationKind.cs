namespace VellaDor.CryptAPI.KP
{
    /// <summary>
    /// Код операции
    /// </summary>
    enum KpOperationKind
    {
        // Подпись
        sign = 0,
        // Подпись с использованием КТА
        sign_kta_cms = 1,
        sign_kta_cms_ac = 2,
        // Сильная аутентификация
        sauth = 3,
        // Проверка подписи
        verify_cms = 4,
        // CMS + A-signature
        sign_cms_ac = 5,
        // Проверка ПС
        data_groups = 6,
        // Bauth Старт
        bauth = 7,
        // Выбор сертификата
        select_auth = 8,
        // Действует с КТА
        cryptocard = 9
    }
}
