/*
 * Builds a read-only view of one additional property. The name fields and type are copied from an
 * EApi.AddProp source; the value is then fetched through a dynamic object and stored in the one
 * nullable value property that matches the type.
 */
using System;

namespace SylaVia
{
    public sealed class EdAddProp
    {

        internal /*===================*/ EdAddProp() { }


        internal /*=====================*/ EdAddProp(
                        /*-------------*/             dynamic rc,
                        /*----------*/               EApi.AddProp source)
        {
            Owner     /**/ = Convert.ToString(source.Owner);
            UIName    /**/ = Convert.ToString(source.UIName);
            APIName   /**/ = Convert.ToString(source.APIName);
            Type_     /**/ = (AddPropsType) source.Type_;
            try
            {
                // This call is resolved at run time. APIName is assigned above so the lookup uses
                // the source's name, and a missing member or a failing call lands in the catch.
                dynamic xx = rc.ValueAddProps(APIName);
                // A DBNull result, like a type not in the switch, leaves every value property
                // null.
                if (! (xx is DBNull))
                    switch (Type_)
                    {
                        case AddPropsType.Bool: ValueAsBool = Convert.ToBoolean(xx); break;
                        case AddPropsType.Date: ValueAsDate = Convert.ToDateTime(xx); break;
                        case AddPropsType.Dec : ValueAsDec  = Convert.ToDecimal (xx); break;
                        case AddPropsType.Int : ValueAsInt  = Convert.ToInt32   (xx); break;
                        case AddPropsType.Text: ValueAsStr  = Convert.ToString  (xx); break;
                    }
            }
            catch (Exception)
            {
                // A failed conversion, such as text that is not a number for Int, ends with all
                // values null rather than a partial result.
                ValueAsBool = null; ValueAsDate = null;
                ValueAsDec  = null; ValueAsInt  = null;
                ValueAsStr  = null;
            }
        }


        public string         Owner     { get; internal set; }
        public string         UIName    { get; internal set; }
        public string         APIName   { get; internal set; }
        public AddPropsType   Type_     { get; internal set; }
        public bool?          ValueAsBool { get; internal set; }
        public DateTime?      ValueAsDate { get; internal set; }
        public decimal?       ValueAsDec  { get; internal set; }
        public int?           ValueAsInt  { get; internal set; }
        public string         ValueAsStr  { get; internal set; }
    }
}
