namespace SelleVex.Enumerates {
    /// <summary>
    /// СТЕМД - Д.3.1.2.3.7
    /// </summary>
    public enum ErrorCode {
        NOT_SPECIFIED = 0,
        
        PACKAGE_WITH_DOC_NOT_FOUND = 1,
        
        PACKAGE_LOCKED_BY_ANOTHER_USER = 2,
        
        GENERAL_ACCESS_LEVEL_INSTEAD_OF_LIMITED = 3,
        
        SMDO_DOC_PARENT_NOT_ADDED = 4,
        
        /// <summary>СТЕМД - нет записи о пересылке</summary>
        FORWARDING_RECORD_NOT_ADDED = 5,
        
        /// <summary>если заявка на обработку, по по каким-то причинам не добавлены рубрики</summary>
        RUBRIC_NOT_ADDED = 6,
        
        LINK_NOT_ADDED = 7,
        
        EXCEPTION_WHILE_REGISTRATION = 8,
        
        ADDRESSEE_NOT_MARKED_ON_FORMATION_OF_DOC = 9,
        
        DOC_SEND_BY_SMDO_FAIL = 10,
        
        EXCEPTION_WHILE_SENDING = 11,
        
        NO_FILES_SELECTED = 12,
        
        SOME_FILES_NOT_SIGNED = 13,
        
        ADDRS_WITH_ERRORS_SELECTED = 14,
        
        /// <summary>
        /// Нет какого-то обязательного сведения: рег.номер, дата регистации документа-отправителя
        /// </summary>
        NO_FULL_DATA_IN_SMDO_DOCPARENT = 15,
        
        /// <summary><![CDATA[нет реакций на датафлоу <<ЗапРегОтпр>>]]></summary>
        NO_REACT = 16, 
        
        /// <summary><![CDATA[в датафлоу <<ЗапРегОтпр>> доступен только ответ "<<ОтвЗапрРегВходящНаходимВБазе>>"]]></summary>
        AVAILABLE_ONLY_DOC_ANSWER_OWND = 17, 
        
        /// <summary><![CDATA[в датафлоу <<ЗапРегОтпр>> доступен только ответ "<<ОтвЗапрРегВходящНеНайден>>"]]></summary>
        AVAILABLE_ONLY_DOC_ANSWER_NCES = 18,

        ADDRESSES_NOT_SELECTED = 19,

        ADDRESSES_ALREADY_SENT = 191,

        FILES_SIZE_OVER_LIMIT = 20,

        FILES_COUNT_OVER_LIMIT = 21,

        DUPLICATE_FILES_TO_SEND = 22,

        FILES_WITH_ERRORS_SELECTED = 23,

        INVALID_ECP = 24,

        CERT_OUT_OF_DATE = 25,

        CONFIRM_PACKET_EXCEPTION = 26,

        FILE_NOT_FOUND = 27,

        EDS_NOT_FOUND = 28,

        HASH_COMPARING = 29,

        SEND_FILE = 30,

        GET_OAIS_DOC_KIND = 31,

        SEND_EDS = 32,

        CANSEL = 33,

        SEND_PACKET = 34,

        RESERVE_NUM = 35,

        ADD_FILE_ERROR = 36,

        SED_DOC_ADD_ERROR = 37,

        //Недостаточно прав
        SED_NOT_ENOUGH_RIGHTS = 38,

        //Заполнены не все поля
        SED_SO_AF_NOT_FILLED = 39

    }
}
