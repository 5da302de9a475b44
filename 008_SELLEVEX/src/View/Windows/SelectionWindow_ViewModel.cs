using DravoLio;
using SelleVex.Delo.OzD;
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.MelviliaDatabase.Entities.Documents;
using SelleVex.Parameters;


using SelleVex.Mail.Access;
using SelleVex.Mail.Exceptions;

namespace SELLEVEX.View.Windows
{
    public sealed class SelectionWindow_ViewModel : BaseWindowViewModel
    {
        public SelectionWindow_ViewModel()
        {
            
        }
    }
}
