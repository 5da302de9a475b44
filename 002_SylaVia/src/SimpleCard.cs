/*
 * Turns three dynamic values into a read-only record; Convert.ToInt32 accepts numbers or numeric
 * text, so "42" becomes Isn 42.
 */
using System;

namespace SylaVia {
    public sealed class SimpleCard {
        internal SimpleCard(dynamic isn, dynamic due, dynamic cardName) {
            Isn = Convert.ToInt32(isn);
            Due = (string) due;
            CardName = (string) cardName;
        }
        public int Isn { get; }
        public string Due { get; }
        public string CardName { get; }
    }
}
