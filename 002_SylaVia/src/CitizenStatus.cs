/*
 * Holds four read-only values. They come either from an EApi.Status object, converted member by
 * member, or straight from the caller's arguments.
 */
using System;

namespace SylaVia
{

    public sealed class CitizenStatus
    {
        /// <summary>
        /// Each member of s goes through Convert, so the constructor throws if Isn cannot be
        /// converted to Int32.
        /// </summary>
        internal CitizenStatus( EApi.Status s ) {
            this.Isn    = Convert.ToInt32( s.Isn );
            this.Due    = Convert.ToString( s.DCode );
            this.Name   = Convert.ToString( s.Name );
            this.Note   = Convert.ToString( s.Note );
        }

        public CitizenStatus( int isn, String due, String name, String note ) {
            this.Isn = isn;
            this.Due = due;
            this.Name = name;
            this.Note = note;
        }

        public int Isn { get; }
        public String Due { get; }
        public String Name { get; }
        public String Note { get; }
    }
}
