/*
 * Defines a rubric classifier entry that is built either from separate field values or by copying
 * from an EApi.Rubric object. It also defines a restriction record holding a code and a
 * description.
 */
using GarbeVio;
using System;
using System.Linq;


namespace SylaVia
{
    #region Классификаторы



    /// <summary>Классификатор рубрик</summary>
    public sealed class Rubric_CL : _BaseTreeClassif, IClassifList
    {
        public Rubric_CL() { }
        internal Rubric_CL(int isn) { this.Isn = isn; }
        /// <summary>
        /// Empty due and name strings are stored as null through EmptyToNull, while index and note
        /// are kept exactly as given.
        /// </summary>
        internal Rubric_CL(int isn, int? parentIsn, bool isNode, string due, string name, String index, String note)
        {
            Isn = isn;
            DCode = due.EmptyToNull();
            Index = index;
            Name = name.EmptyToNull();
            Note = note;
            ParentIsn = parentIsn;
            IsNode = isNode;
        }

        #region Свойства

        /// <summary>Индекс</summary>
        public string Index { get; internal set; }

        /// <summary>Описание</summary>
        public string Note { get; internal set; }

        #endregion

        public void FillByEapiSource(object source)
        {
            // A source that is not an EApi.Rubric, including null, skips the copy and raises a
            // plain Exception.
            var s = source as EApi.Rubric;
            if (s != null)
            {
                Isn = Convert.ToInt32(s.Isn);
                DCode = Convert.ToString(s.DCode);
                Index = Convert.ToString(s.Index);
                Name = Convert.ToString(s.Name);
                Note = Convert.ToString(s.Note);
                // Any exception while reading the parent, such as a null Parent, is caught, so the
                // parent fields may keep their earlier values while the other fields are still
                // updated.
                try
                {
                    ParentIsn = EdConvert.ToInt_N(s.Parent.Isn);
                    ParentName = EdConvert.TryConvertTo<string>(s.Parent.Name);
                }
                catch
                {
                }

                IsNode = s.IsNode;
            }
            else
                throw new Exception();
        }
    }

    #region _Security

    /// <summary>Ограничения</summary>
    public sealed class EdSecurity : EApiBase
    {
        /// <summary>
        /// The isn is passed to EApiBase, and Name and Note are set later through their internal
        /// setters.
        /// </summary>
        internal EdSecurity(int isn) : base(isn) { }

        /// <summary>Код</summary>
        public string Name { get; internal set; }

        /// <summary>Описание</summary>
        public string Note { get; internal set; }

    }
    #endregion

    #endregion

}
