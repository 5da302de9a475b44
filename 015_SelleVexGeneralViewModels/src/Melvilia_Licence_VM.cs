/*
 * Holds a license key and its expiry time. Both constructors run the base constructor, which sets
 * VisByCryptoPack when SharedVariables.Loaded is true.
 */
using System;

namespace SelleVex.GeneralViewModels
{
    public sealed class Melvilia_Licence_VM : BaseBindableViewModel
    {
        public Melvilia_Licence_VM()
            : base()
        {
        }

        public Melvilia_Licence_VM(string key, DateTime expiredAt)
            :base()
        {
            Key = key;
            ExpiredTs = expiredAt;
        }

        public string Key { get; set; }
        public DateTime ExpiredTs { get; set; }
    }
}
