namespace SelleVex.Enumerates {
    public enum SentStatusKind {
        /// <summary><ОтпрСтс>0 - создана</ОтпрСтс></summary>
        Создана = 0,

        /// <summary><ОтпрСтс>1 - не отправлена</ОтпрСтс></summary>
        НеОтправлена = 1,

        /// <summary><ОтпрСтс>2 - ожидаем</ОтпрСтс></summary>
        Ожидаем = 2,

        /// <summary><ОтпрСтс>3 - успешно</ОтпрСтс></summary>
        Успешно = 3,

        /// <summary><ОтпрСтс>4 - ошибочно</ОтпрСтс></summary>
        Ошибочно = 4,

        /// <summary><ОтпрСтс>5 - внимание</ОтпрСтс></summary>
        Внимание = 5
    }
}
