namespace VellaDor
{
    /// <summary>
    /// Обертка запроса к смарт-карте в формате ISO-7816
    /// </summary>
    public sealed class ApduCommand
    {
        /// <summary>
        /// Сборка запроса
        /// </summary>
        public ApduCommand(byte cla, byte ins, byte p1, byte p2, byte[] data, byte le)
        {
            this.CLA = cla;
            this.INS = ins;
            this.P1 = p1;
            this.P2 = p2;
            this.DATA = data;
            this.LE = le;

            this.Command = CreateCommand();
        }

        /// <summary>
        /// Сборка запроса
        /// </summary>
        public ApduCommand(byte cla, byte ins, byte p1, byte p2, byte lc, byte[] data, byte le)
        {
            this.CLA = cla;
            this.INS = ins;
            this.P1 = p1;
            this.P2 = p2;
            this.LC = lc;
            this.DATA = data;
            this.LE = le;

            this.Command = CreateCommand2();
        }

        /// <summary>
        /// Байт класса инструкции
        /// </summary>
        public byte CLA { get; }

        /// <summary>
        /// Байт кода инструкции
        /// </summary>
        public byte INS { get; }

        /// <summary>
        /// Байт-параметр 1
        /// </summary>
        public byte P1 { get; }

        /// <summary>
        /// Байт-параметр 2
        /// </summary>
        public byte P2 { get; }

        /// <summary>
        /// Байт длины данных в запросе
        /// </summary>
        public byte LC { get; }

        /// <summary>
        /// Данные в запросе
        /// </summary>
        public byte[] DATA { get; }

        /// <summary>
        /// Байт длины данных в ответе
        /// </summary>
        public byte LE { get; }

        /// <summary>
        /// Сформированный готовый к работе запрос, вычисляется при создании
        /// </summary>
        public byte[] Command { get; private set; }

        byte[] CreateCommand()
        {
            byte[] buff;

            if (this.DATA == null)
            {
                buff = new byte[4 + ((this.LE == 0) ? 0 : 1)];

                if (this.LE != 0)
                {
                    buff[4] = this.LE;
                }
            }
            else
            {
                buff = new byte[5 + this.DATA.Length];

                for (int i = 0; i < this.DATA.Length; i++)
                {
                    buff[5 + i] = this.DATA[i];
                }

                buff[4] = (byte)this.DATA.Length;
            }

            buff[0] = this.CLA;
            buff[1] = this.INS;
            buff[2] = this.P1;
            buff[3] = this.P2;

            return buff;
        }

        /// <summary>
        /// Минимальное количество параметров - CLA, INS, P1, P2
        /// </summary>
        private const int minParamsCnt = 4;

        /// <summary> 
        /// При коде: 05 01 15 20 00 00 00 00 00 00
        /// Данный метод формирует массив байтов запроса для не стандартного ответа карты - 920
        /// Если SW1 и SW2 равны 0x92, 0x2xh, то длина выходных данных равна xh + 256
        /// 05 - bClass - код класса инструкции
        /// 01 - bInstructionCode - код инструкции
        /// 15 - P1 - параметр 1
        /// 20 - P2 - параметр 2
        /// 00 - Lc - Длина данных передаваемых в command сообщении
        /// 00 - Le - Максимальная длина response - в этом случае не используется
        /// 00 - не значащие байты - не используются
        /// </summary>
        byte[] CreateCommand2()
        {
            byte[] command;

            if (this.DATA == null)
            {
                command = new byte[minParamsCnt + 1 + ((this.LE == 0) ? 0 : 1)];

                if (this.LE != 0)
                {
                    command[minParamsCnt + 1] = this.LE;
                }
            }
            else
            {
                command = new byte[(minParamsCnt + 2) + this.DATA.Length];

                for (int i = 0; i < this.DATA.Length; i++)
                {
                    command[(minParamsCnt + 1) + i] = this.DATA[i];
                }

                command[(minParamsCnt + 1) + this.DATA.Length] = this.LE;
            }

            command[0] = this.CLA;
            command[1] = this.INS;
            command[2] = this.P1;
            command[3] = this.P2;
            command[4] = this.LC;

            return command;
        }
    }
}
