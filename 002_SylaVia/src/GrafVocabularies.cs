/*
 * Lets a user pick entries from eleven classifier kinds, each read through its own Graf repository
 * built on the owning provider. Each Select method creates a repository and passes it to a modal
 * selector dialog. GetClassifItemsAsync chooses the repository from a VocabularyKind and loads
 * items without showing a dialog. A new repository is created for every call and none is kept
 * between calls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable CS1591

namespace SylaVia
{

    public sealed class GrafVocabularies : _BaseSubProvider, IVocabularies
    {
        /// <summary>
        /// The owner given here becomes this.Owner. Every repository below is built on it.
        /// </summary>
        internal GrafVocabularies(IDeloProvider owner) : base( owner ) { }


        #region   [ + ]   СПРАВОЧНИКИ, ОБЩИЕ ДЛЯ ВЕБ И ГРАФ
        /// <summary>
        /// Shows GrafClassifSelectorDialog modally. The chosen items are read only when ShowDialog
        /// returns true. Cast&lt;T&gt; throws InvalidCastException if the dialog returns items that
        /// are not of type T.
        /// </summary>
        private T[] SelectClassif<T>( IGrafClassifRepo repo, ClassifSelectorOptions cso )
            where T : class, IClassif
        {
            T[] result = null;
            var win = new GrafClassifSelectorDialog( repo, cso );
            if( win.ShowDialog() == true )
                result = win.Get().Cast<T>().ToArray();
            // If the dialog is cancelled, closed, or ShowDialog returns null, the result is an
            // empty array, never null.
            return result ?? new T[ 0 ];
        }

        /// <summary>
        /// All Select methods follow this pattern: a new repository over Owner, then SelectClassif
        /// with the matching T. The repository type and T must match, or the cast in SelectClassif
        /// throws once the user confirms.
        /// </summary>
        public Category_CL[] Category_Select( ClassifSelectorOptions cso ) {
            var repo = new Category_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<Category_CL>( repo, cso );
        }

        public Citizen_CL[] Citizen_Select( ClassifSelectorOptions cso ) {
            var repo = new Citizen_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<Citizen_CL>( repo, cso );
        }

        public Delivery_CL[] Delivery_Select( ClassifSelectorOptions cso ) {
            var repo = new Delivery_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<Delivery_CL>( repo, cso );
        }

        public Department_CL[] Department_Select( ClassifSelectorOptions cso ) {
            var repo = new Department_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<Department_CL>( repo, cso );
        }

        public DocGroup_CL[] DocGroup_Select( ClassifSelectorOptions cso ) {
            var repo = new DocGroup_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<DocGroup_CL>( repo, cso );
        }

        public Link_CL[] Link_Select( ClassifSelectorOptions cso ) {
            var repo = new Link_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<Link_CL>( repo, cso );
        }

        public Organiz_CL[] Organiz_Select( ClassifSelectorOptions cso ) {
            var repo = new Organiz_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<Organiz_CL>( repo, cso );
        }

        public Region_CL[] Regions_Select( ClassifSelectorOptions cso ) {
            var repo = new Region_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<Region_CL>( repo, cso );
        }

        public Rubric_CL[] Rubric_Select( ClassifSelectorOptions cso ) {
            var repo = new Rubric_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<Rubric_CL>( repo, cso );
        }

        public Security_CL[] Security_Select( ClassifSelectorOptions cso ) {
            var repo = new Security_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<Security_CL>( repo, cso );
        }

        public SignKind_CL[] SignKind_Select( ClassifSelectorOptions cso ) {
            var repo = new SignKind_CL_Graf_Repo( this.Owner );
            return this.SelectClassif<SignKind_CL>( repo, cso );
        }
        #endregion


        /// <summary>
        /// One repository is built for each kind. A kind not listed throws NotImplementedException
        /// before any query runs.
        /// </summary>
        public async Task<object[]> GetClassifItemsAsync( VocabularyKind vk, ClassifSearcherOptions cso ) {
            IGrafClassifRepo repo = null;
            switch (vk) {
                case VocabularyKind.Category:   repo = new Category_CL_Graf_Repo( this.Owner ); break;
                case VocabularyKind.Citizen:    repo = new Citizen_CL_Graf_Repo( this.Owner ); break;
                case VocabularyKind.Delivery:   repo = new Delivery_CL_Graf_Repo( this.Owner ); break;
                case VocabularyKind.Department: repo = new Department_CL_Graf_Repo( this.Owner ); break;
                case VocabularyKind.DocGroup:   repo = new DocGroup_CL_Graf_Repo( this.Owner ); break;
                case VocabularyKind.Link:       repo = new Link_CL_Graf_Repo( this.Owner ); break;
                case VocabularyKind.Organiz:    repo = new Organiz_CL_Graf_Repo( this.Owner ); break;
                case VocabularyKind.Regions:    repo = new Region_CL_Graf_Repo( this.Owner ); break;
                case VocabularyKind.Rubric:     repo = new Rubric_CL_Graf_Repo( this.Owner ); break;
                case VocabularyKind.Security:   repo = new Security_CL_Graf_Repo( this.Owner ); break;
                case VocabularyKind.SignKind:   repo = new SignKind_CL_Graf_Repo( this.Owner ); break;
                default: throw new NotImplementedException();
            }
            // If cso is already a ClassifSelectorOptions, it is passed on unchanged. Otherwise a
            // new options object copies only Deleted, BaseUID and Filter, so any other settings
            // are dropped. A null cso gives options with all three values null.
            var items = await repo.GetAsync( cso as ClassifSelectorOptions ?? new ClassifSelectorOptions { Deleted = cso?.Deleted, BaseUID = cso?.BaseUID, Filter = cso?.Filter } );
            return items;
        }
    }
}
