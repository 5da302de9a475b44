/*
 * For organizations that have a contact with the surname "СМДО", looks up that contact's duty code
 * with DictionaryOrganization.GetElementBySmdoCode. It then adds or removes the "(ДЕЛО)" marker in
 * the organization note, depending on whether the matched element's typeSed name contains
 * "Электронное дело". Hatiko.ApiKind picks the path. EAPI reads everything with one SQL query and
 * saves each changed row through SaveOrganizWebAsync. Any other kind reads pages of 500 and sends
 * one updateOrganizCl mutation per changed item. The result is the incoming count plus the number
 * of saved records.
 */
using System;
using System.Linq;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using GarbeVio;
using SelleVex.GeneralViewModels;
using SelleVex.Office;
using SelleVex.Loggers;
using SelleVex.Extensions;
using SelleVex.jalneLio;
using SelleVex.Dictionaries;
using SelleVex.Delo;
using SelleVex.Controller;
using SylaVia;

namespace SELLEVEX.ViewModel
{
	internal sealed partial class DictionariesWindowVM : ViewModelBase
	{
    #region PartTwo

    /// <summary>
    /// The count argument is a running tally from the caller, and this method adds to it.
    /// </summary>
    [Obsolete("Untested query")]
		private static async Task<int> PartTwoAsync( int count, CancellationTokenSource token )
		{
			var delo = Hatiko.CurrentProvider;

		  if( Hatiko.ApiKind == DeloApiKind.EAPI )
    	{
			  var recordsetDT = await delo.ExecuteDynamicAsync( @"
SELECT
  ORGANIZ_CL.DUE, ORGANIZ_CL.ISN_NODE, ORGANIZ_CL.ISN_HIGH_NODE, ORGANIZ_CL.CLASSIF_NAME,
  ORGANIZ_CL.FULLNAME, ORGANIZ_CL.ZIPCODE, ORGANIZ_CL.CITY, ORGANIZ_CL.ADDRESS,
  ORGANIZ_CL.MAIL_FOR_ALL, ORGANIZ_CL.NOTE, ORGANIZ_CL.OKPO, ORGANIZ_CL.INN,
  ORGANIZ_CL.ISN_REGION, ORGANIZ_CL.ISN_ADDR_CATEGORY,
  CONTACT.DUTY, REGION_CL.DUE AS REGION_DUE
FROM ORGANIZ_CL JOIN CONTACT ON ORGANIZ_CL.ISN_NODE = CONTACT.ISN_ORGANIZ
FULL JOIN REGION_CL ON ORGANIZ_CL.ISN_REGION = REGION_CL.ISN_NODE

  WHERE ORGANIZ_CL.DELETED = 0 AND CONTACT.DELETED = 0
  AND UPPER( CONTACT.SURNAME ) = 'СМДО'
" );

			  TraceLogger.Instance.Write( String.Format( "Часть 2 - найдено организаций: {0}", recordsetDT.Rows.Count ), "PartTwoAsync" );

			  // The inner JOIN on CONTACT yields one row per matching contact, so an organization
			  // with several such contacts is visited several times.
			  foreach( DataRow recordset in recordsetDT.Rows )
			  {
			    // On cancellation the method returns 0 rather than the tally reached so far.
			    if( token.IsCancellationRequested )
			      return 0;

			    var isEdited = false;
			    var aNote = String.Empty;

			    var org = Convert.ToString( recordset["DUTY"] );
			    // When no dictionary element matches, isEdited stays false and the row is left
			    // unchanged.
			    var element = DictionaryOrganization.Instance.GetElementBySmdoCode( org );
			    if( element != null )
			    {
			      aNote = Convert.IsDBNull( recordset["NOTE"] ) ? String.Empty : Convert.ToString( recordset["NOTE"] );

			      // Both sides are lowered, so the phrase check ignores case.
			      if( element.typeSed.name.ToLower().Contains( "Электронное дело".ToLower() ) )
			      {
			        // требуется добавить маркер
			        if( !aNote.Contains( "(ДЕЛО)" ) )
			        {
			          // Example: the note "abc" becomes "(ДЕЛО) abc", and an empty note becomes
			          // "(ДЕЛО)".
			          aNote = String.IsNullOrEmpty( aNote ) ? "(ДЕЛО)" : "(ДЕЛО) " + aNote;
			          isEdited = true;
			        }
			      }
			      else
			      {
			        // требуется убрать маркер
			        if( aNote.Contains( "(ДЕЛО)" ) )
			        {
			          // The marker with its trailing space is removed first, so "(ДЕЛО) abc"
			          // becomes "abc" rather than " abc". The second Replace then clears any bare
			          // marker that is left.
			          aNote = aNote.Replace( "(ДЕЛО) ", String.Empty ).Replace( "(ДЕЛО)", String.Empty );
			          isEdited = true;
			        }
			      }
			    }

			    if( isEdited )
			    {
			      // надо изменить запись в деле
			      var aIsn = Convert.ToInt32( recordset["ISN_NODE"] );
			      var aDue = Convert.ToString( recordset["DUE"] );

			      // The SQL query does not select an email, so it is fetched separately before
			      // saving.
			      var email = await SqlQueriesCustom.GetContactEmail( aIsn );

			      // Every field except the note is passed back exactly as it was read from the
			      // row, so the note is the only change.
			      var result = await delo.StoredProcedures.SaveOrganizWebAsync( "U", aIsn, aDue, recordset["ISN_HIGH_NODE"], Convert.ToString( recordset["CLASSIF_NAME"] ),
			        recordset["ZIPCODE"], Convert.ToString( recordset["CITY"] ), Convert.ToString( recordset["ADDRESS"] ),
			        Convert.ToString( recordset["FULLNAME"] ), Convert.ToString( recordset["OKPO"] ), Convert.ToString( recordset["INN"] ),
			        Convert.ToString( recordset["REGION_DUE"] ), email, Convert.ToInt32( recordset["MAIL_FOR_ALL"] ), recordset["ISN_ADDR_CATEGORY"].ToInt_N(), aNote );

			      aIsn = result.Item1;
			      aDue = result.Item2;

			      count++;
			    }
			  }

			}
			else
      {
        // The cursor sent to the server goes -1, 499, 999 and so on, one step of 500 per page.
        var after = -1; // страт с записи списка
		    while( true )
			  {
          const string csQuery1 = "{organizClsPg(after:\"";
			    const string csQuery2 = ",filter:{and:[{deleted:{equal:{value:0}}},{contacts:{any:{and:[{deleted:{equal:{value:0}}},{surname:{equal:{value:\"СМДО\"}}}]}}}]}){ items {due note contactsPg(filter:{and:[{deleted:{equal:{value:0}}},{surname:{equal:{value:\"СМДО\"}}}]}){items{duty surname}}}}}";

          // Example: the first request carries after:"-1",first: 500 followed by the filter text.
          var query = $"{csQuery1}{after}\",first: {500}{csQuery2}";
				  var response = await delo.ExecuteDynamicAsync( query );

				  // The cursor moves on before the empty check, so it is already past the last
				  // page when the loop ends.
				  after += 500;

				  // Paging stops at the first empty page.
				  if( response.data.organizClsPg.items.Count == 0 )
				    break;

				  TraceLogger.Instance.Write( String.Format( "Часть 2 - найдено организаций: {0}", response.data.organizClsPg.items.Count ), "PartTwoAsync" );

				  foreach( var item in response.data.organizClsPg.items ) // UibOrganiz
				  {
				    if( token.IsCancellationRequested )
				      return 0;

				    var isEdited = false;
				    var aNote = String.Empty;
				    // Organizations without a matching contact are skipped. Only the first
				    // contact's duty is used.
				    if( item.contactsPg.items.Count != 0 )
				    {
				      var org = Convert.ToString( item.contactsPg.items[0].duty );
				      var element = DictionaryOrganization.Instance.GetElementBySmdoCode( org );
              if( element != null )
				      {
                var itemNote = Convert.ToString( item.note );
                aNote = String.IsNullOrEmpty( itemNote ) ? String.Empty : itemNote;

					      var typeSedname = Convert.ToString( element.typeSed?.name );
					      if( typeSedname.ContainsIgnoreCase( "Электронное дело" ) )
						    {
  				        // требуется добавить маркер
					        if( !aNote.Contains( "(ДЕЛО)" ) )
					        {
						        aNote = String.IsNullOrEmpty( aNote ) ? "(ДЕЛО)" : "(ДЕЛО) " + aNote;
						        isEdited = true;
					        }
						    }
						    else
						    {
						      // требуется убрать маркер
						      if( aNote.Contains( "(ДЕЛО)" ) )
						      {
						        aNote = aNote.Replace( "(ДЕЛО) ", String.Empty ).Replace( "(ДЕЛО)", String.Empty );
						        isEdited = true;
						      }
						    }
				      }
            }

				    if( isEdited )
				    {
				      // надо изменить запись в деле

				      var aDue = Convert.ToString( item.due );

				      // в "грязных" записях возможен символ XML &#x0;, который библиотека не распознает
				      // поэтому надо и в SQL скрипте явно кодировать текст записи
				      var updateSql =
@"mutation{updateOrganizCl(input:{clientMutationId:""u1"", data:{due:""" + aDue +
@""",note:""" + DeloProviderExtensionsP.FixForGrafSubquery( aNote ) + "\"}})" +
@"{success,clientMutationId,message,messageCode,messageData,systemMessage}}";

					  // A failed update, whether from the request or from either error check, is
					  // logged with its due. The record is then not counted, and the loop goes on
					  // to the next item.
					  try
					  {
					    var response2 = await delo.ExecuteDynamicAsync( updateSql );
					    ErrorsProcessor.ProcessRequestErrors( response2 );
					    ErrorsProcessor.ProcessObjErrors( response2.data.updateOrganizCl );
						  count++;
						}
						catch( Exception ex )
						{
						  TraceLogger.Instance.Write( String.Format( "Часть 2 - ошибка изменения организации {0}: {1}", aDue, ex.Message ), "PartTwoAsync" );
						}
				  }
			  }

			}
    }

      // The returned value is the incoming count plus every record that was updated without error.
      return count;
	  }

    #endregion
  }
}
