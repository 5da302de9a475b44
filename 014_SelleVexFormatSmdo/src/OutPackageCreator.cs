/*
 * Builds an outgoing SMDO package for a registration card as one of three message kinds: a
 * document, an answer to a received document, or additional materials. Each builder follows the
 * same sequence. It resolves addressees against the Nces dictionaries, unloads the checked files
 * and their signatures into a folder, and validates files, message type and signature counts. It
 * then assembles sender, header, document transfers and body into an Envelop30 wrapped in an
 * OutPackage. Settings come from SharedSettings.Current, lookups from DictionaryLogic, and card
 * data from Hatiko.CurrentProvider. Failed checks throw before any package is returned.
 */
using VellaDor;
using SylaVia;
using GarbeVio;
using SelleVex.Crypto;
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using SelleVex.Parameters;
using SelleVex.Delo;
using SelleVex.Dictionaries;
using SelleVex.Extensions;
using SelleVex.Loggers;
using SelleVex.jalneLio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SelleVex.FormatSmdo.PackageCreator;
using SelleVex.UI.MessageBox;

namespace SelleVex.FormatSmdo
{
    /// <summary>
    /// Holds no state of its own. Every method reads only its parameters, the shared settings, the
    /// dictionaries and the current provider.
    /// </summary>
    public static class OutPackageCreator
    {
        #region Methods

        /// <summary>
        /// Loads the card once by the document ISN and passes that same object to the builder that
        /// matches createParams.Document.Type. sobr only affects answers, where it limits each file
        /// to a single signature. Any other message type, acknowledgement included, throws.
        /// </summary>
        public static async Task<OutPackage> CreateRegistrationPackageAsync(OutPackageCreatorParams createParams, bool sobr)
        {
            EdRcOut rc = await Hatiko.CurrentProvider.GetEdRcOutAsync(createParams.Document.Isn);

            switch (createParams.Document.Type)
            {
                case MessageType.Document:
                    return await CreateDocumentPackageAsync(rc, createParams);
                case MessageType.DocumentAnswer:
                    return await CreateAswerPackageAsync(rc, createParams, sobr);
                case MessageType.AddDocuments:
                    return await CreateAddDocumentPackageAsync(rc, createParams);
                default:
                    throw new Exception("Неизвестный тип документа");
            }
        }

        #region CreatePackage

        private static async Task<OutPackage> CreateDocumentPackageAsync(EdRcOut rc, OutPackageCreatorParams createParams)
        {
            //HTK-220 : Put this at the begining - let's check at the begining that it's exists, even if this will slow down the whole process
            List<OutDocumentAdressate> adresates = GetAddresates(createParams.AddressList, false);
            // Files are unloaded to disk here, before any check runs, because the size, hash and
            // signature checks read values that only exist after unloading. sobr is false for a
            // plain document, so every accepted signature of a file is sent.
            List<FileWithEdsModel> files = await GetFileslistAsync(rc, createParams);

            // No XML object is created until this passes. Any CustomException here ends the build
            // with no package.
            await CheckFilesAndMesageTypeAndEdsAsync(rc, files, createParams);

            Sender30 sender = CreateSender();
            // isOais is false, so receivers are matched only against organization entries flagged
            // IsReal.
            Header30 header = CreateHeader(sender, createParams.AddressList, createParams.Document.Type, false);

            List<DocTransfer30> docTransfers = CreateDocTransfers(files, false);

            Document30 doc = await CreateDocumentAsync(rc, docTransfers, createParams);
            Body30 body = new Body30 { Document = doc };
            // Built from RegNum and DocDate formatted as dd.MM.yyyy, giving "№ <number> от
            // <date>". It feeds the envelope subject.
            string documentInfo = "№ " + createParams.Document.RegNum + " от " + createParams.Document.DocDate.GetString("dd.MM.yyyy");

            // dtstamp is UTC with a trailing Z. The same string is copied into DateSent, so the
            // envelope and the package always carry the same time.
            Envelop30 envelop = new Envelop30   //in docs: envelope
            {
                dtstamp = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                type = "SDIP-2.1.1",
                msg_id = createParams.MessageID.ToString()
            };
            // Called after the envelope exists because CreateSubject also writes the subject onto
            // the envelope. For Document it needs only documentInfo and the card kind.
            envelop.subject = CreateSubject(envelop, createParams.Document.Type, createParams.Document.DocKind, documentInfo);
            envelop.Header = header;
            envelop.Body = body;

            // A plain document has no parent package, so ParentId stays null. PackageId and
            // Attachments are also left null here.
            OutPackage package = new OutPackage
            {
                Files = files,
                HeaderId = "SMDO~1.0.0",
                ParentId = null,
                DateSent = envelop.dtstamp,
                AdditionalProperties = null,
                PackageId = null,
                Attachments = null,
                PackageContent = new PackageContent { Envelop = envelop },
            };
            package.Adressates.AddRange(adresates);

            return package;
        }

        /// <summary>
        /// Sends additional materials for an earlier document. The body carries an AddDocuments
        /// folder instead of a Document30, and signatures are never reduced to one per file.
        /// </summary>
        private static async Task<OutPackage> CreateAddDocumentPackageAsync(EdRcOut rc, OutPackageCreatorParams createParams)
        {
            List<OutDocumentAdressate> adresates = GetAddresates(createParams.AddressList, false);
            List<FileWithEdsModel> files = await GetFileslistAsync(rc, createParams);

            await CheckFilesAndMesageTypeAndEdsAsync(rc, files, createParams);

            Sender30 sender = CreateSender();

            Header30 header = CreateHeader(sender, createParams.AddressList, createParams.Document.Type, false);

            List<DocTransfer30> docTransfers = CreateDocTransfers(files, false);


            // The folder takes the card contents, the rubric-derived add type, the note and a
            // reference to the linked parent card.
            Body30 body = new Body30
            {
                AddDocuments = await CreateAddDocumentAsync(rc, docTransfers),
            };
            string documentInfo = "№ " + createParams.Document.RegNum + " от " + createParams.Document.DocDate.GetString("dd.MM.yyyy");

            // Header and Body must be set inside the initializer, before CreateSubject runs. For
            // AddDocuments the subject is read from Body.AddDocuments.Folder[0].Referred, which
            // would not exist yet otherwise.
            Envelop30 envelop = new Envelop30  //in docs: envelope
            {
                dtstamp = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                type = "SDIP-2.1.1",
                msg_id = createParams.MessageID.ToString(),
                Header = header,
                Body = body
            };
            envelop.subject = CreateSubject(envelop, createParams.Document.Type, createParams.Document.DocKind, documentInfo);


            OutPackage package = new OutPackage
            {
                Files = files,
                HeaderId = "SMDO~1.0.0",
                ParentId = null,
                DateSent = envelop.dtstamp,
                AdditionalProperties = null,
                PackageId = null,
                Attachments = null,
                PackageContent = new PackageContent { Envelop = envelop },
            };
            package.Adressates.AddRange(adresates);

            return package;
        }

        /// <summary>
        /// Builds an answer. Unlike the other builders it passes createParams.IsOais to the
        /// addressee and receiver lookups, so OAIS answers resolve against the administrative
        /// procedure list. sobr is forwarded to CreateDocTransfers.
        /// </summary>
        private static async Task<OutPackage> CreateAswerPackageAsync(EdRcOut rc, OutPackageCreatorParams createParams, bool sobr)
        {
            //HTK-220 : Put this at the begining - let's check at the begining that it's exists, even if this will slow down the whole process
            List<OutDocumentAdressate> adresates = GetAddresates(createParams.AddressList, createParams.IsOais);
            List<FileWithEdsModel> files = await GetFileslistAsync(rc, createParams);

            await CheckFilesAndMesageTypeAndEdsAsync(rc, files, createParams);

            Sender30 sender = CreateSender();
            Header30 header = CreateHeader(sender, createParams.AddressList, createParams.Document.Type, createParams.IsOais);

            List<DocTransfer30> docTransfers = CreateDocTransfers(files, sobr);

            // Because the type is DocumentAnswer, CreateDocumentAsync fills doc.DocParent, which
            // the parent-package lookup below relies on.
            Document30 doc = await CreateDocumentAsync(rc, docTransfers, createParams);
            Body30 body = new Body30
            {
                Document = doc
            };

            string documentInfo = "№ " + createParams.Document.RegNum + " от " + createParams.Document.DocDate.GetString("dd.MM.yyyy");

            Envelop30 envelop = new Envelop30   //in docs: envelope
            {
                dtstamp = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                type = "SDIP-2.1.1",
                msg_id = createParams.MessageID.ToString()
            };
            envelop.subject = CreateSubject(envelop, createParams.Document.Type, createParams.Document.DocKind, documentInfo);
            envelop.Header = header;
            envelop.Body = body;

            // ParentId is set only when the parent's delivery_type is 1. In that case the stored
            // incoming package id is looked up by the parent's lastmsg_id, and a missing row
            // aborts with the answer's number and date in the message.
            string packageIdFromParetnId = string.Empty;
            //доп. материалы
            if (doc.DocParent.delivery_type == 1)
            {
                string pid = In_Message_Repository.SelectPackageIdByMsgGuid(doc.DocParent.lastmsg_id);

                if (pid == null)
                {
                    throw new CustomException("В БД ИПО не найден документ с MSG_ID " + doc.DocParent.lastmsg_id + ", " +
                    "к которому сформирован документ-ответ №" + createParams.Document.RegNum + " от "
                    + createParams.Document.DocDate.ToShortDateString() + ".");
                }

                packageIdFromParetnId = pid;
            }

            // ParentId is null unless the lookup above produced a non-empty id.
            OutPackage package = new OutPackage
            {
                Files = files,
                HeaderId = "SMDO~1.0.0",
                ParentId = string.IsNullOrEmpty(packageIdFromParetnId) ? null : packageIdFromParetnId,
                DateSent = envelop.dtstamp,
                AdditionalProperties = null,
                PackageId = null,
                Attachments = null,
                PackageContent = new PackageContent { Envelop = envelop },
            };
            package.Adressates.AddRange(adresates);
            return package;
        }

        #endregion

        #region Create XML objects

        /// <summary>
        /// msg_type is the numeric value of the MessageType enum. msg_acknow is 0 for
        /// acknowledgements and 2 for every other type.
        /// </summary>
        private static Header30 CreateHeader(Sender30 sender, List<Addressee> addressList, MessageType messageType, bool isOais)
        {
            Header30 result = new Header30
            {
                msg_type = (int)messageType,
                msg_acknow = messageType == MessageType.Acknowledgement ? 0 : 2,
                Sender = sender,
                Receiver = GetResieversList(addressList, isOais)
            };
            return result;
        }

        /// <summary>
        /// Matches each addressee's SMDO code case-insensitively. It searches the administrative
        /// procedure list for OAIS and only IsReal organizations otherwise. Unmatched addressees
        /// are skipped without error, so there may be fewer receivers than addresses. The matching
        /// GetAddresates call has already thrown if none matched at all.
        /// </summary>
        private static List<Receiver30> GetResieversList(List<Addressee> addressList, bool isOais)
        {
            List<Receiver30> result = new List<Receiver30>();

            foreach (Addressee address in addressList)
            {
                IOrganization org;
                if (isOais)
                    org = DictionaryLogic.NcesAPList.Where(x => ((x.SmdoCode != null) && x.SmdoCode.ToLower() == address.SmdoCode.ToLower())).FirstOrDefault();
                else
                    org = DictionaryLogic.NcesOrganizationsList.Where(x => ((x.smdoCode != null) && x.smdoCode.ToLower() == address.SmdoCode.ToLower() && x.IsReal == true)).FirstOrDefault();

                if (org == null)
                    continue;

                Organization30 organization = new Organization30
                {
                    Address = null,
                    organization_string = org.FullName,
                    Econtact = null
                };

                // Id keeps the addressee's own code as typed, not the dictionary's casing. Name
                // and organization_string both use the dictionary's full name.
                Receiver30 receiver = new Receiver30
                {
                    Id = address.SmdoCode,
                    Name = org.FullName,
                    Organization = organization
                };
                result.Add(receiver);
            }

            return result;
        }

        /// <summary>
        /// The current organization id from settings must exist as an IsReal organization, compared
        /// case-insensitively; otherwise this throws. Id is copied from settings verbatim, Name
        /// comes from the dictionary, and SystemDetails is the software version constant.
        /// </summary>
        private static Sender30 CreateSender()
        {
            Sender30 result = new Sender30();

            Subscriber org = DictionaryLogic.NcesOrganizationsList.Where(x => ((x.smdoCode != null) && x.smdoCode.ToLower() == SharedSettings.Current.CurrentOrganizationId.ToLower() && x.IsReal == true)).FirstOrDefault();
            if (org == null)
                throw new Exception("Текущая организация из настроек не найдена в справочниках НЦЭУ.");

            result.Id = SharedSettings.Current.CurrentOrganizationId;
            result.SystemId = "f447735e-cca7-4f6e-b59d-174ce728bd98";
            result.System = "Система автоматизации делопроизводства и электронного документооборота «Электронное ДЕЛО» с использованием интеграционного программного обеспечения «Электронное ДЕЛО - СМДО»";
            result.Name = org.FullName;
            result.SystemDetails = Constants.SOFTWARE_VERSION;

            return result;
        }

        /// <summary>
        /// Creates one DocTransfer30 per file in list order. Type is the extension from the file
        /// path including its dot, for example ".pdf". Data carries no inline content; it points to
        /// the file through ReferenceId, such as "attach1".
        /// </summary>
        private static List<DocTransfer30> CreateDocTransfers(List<FileWithEdsModel> files, bool sobr)
        {
            List<DocTransfer30> result = new List<DocTransfer30>();

            DocTransfer30 docTransfer;
            EdsModel eds;

            foreach (FileWithEdsModel file in files)
            {
                docTransfer = new DocTransfer30();

                docTransfer.Name = file.Name;
                docTransfer.Type = Path.GetExtension(file.Path);
                docTransfer.OrderNum = file.OrderNum;
                docTransfer.Data = new Data30() { Value = null, Referenceid = file.ReferenceId };

                docTransfer.Signature = new List<Signature30>();

                // With sobr, exactly one signature is sent. The latest kind-3 signature by
                // SignTime is preferred, else the latest of any kind. SignTime strings share one
                // fixed UTC format, so sorting them follows time order. Example: kind 3 at 10:00
                // and kind 0 at 11:00 → the 10:00 kind-3 signature is chosen.
                if (sobr)
                {
                    eds = file.Edses.OrderBy(x => x.SignTime).LastOrDefault(x => x.KindIsn == 3);

                    if (eds == null)
                    {
                        eds = file.Edses.OrderBy(x => x.SignTime).LastOrDefault();
                    }

                    Signature30 signTemp = new Signature30
                    {
                        Value = eds.Content,
                        Signer = eds.Signer,
                        Signtime = eds.SignTime
                    };
                    docTransfer.Signature.Add(signTemp);
                }
                else
                {
                    // Without sobr, every signature kept by GetFileWithEdsAsync is copied in card
                    // order. CheckEdsCount may already have trimmed that list.
                    foreach (EdsModel edsSig in file.Edses)
                    {
                        Signature30 signTemp = new Signature30
                        {
                            Value = edsSig.Content,
                            Signer = edsSig.Signer,
                            Signtime = edsSig.SignTime
                        };
                        docTransfer.Signature.Add(signTemp);
                    }
                }
                result.Add(docTransfer);
            }

            if (result.Count < files.Count)
                throw new CustomException("К РК документа прикреплены не все отмеченные для отправки файлы.");

            return result;
        }

        /// <summary>
        /// Fills the document element from both the card and the send parameters. The document ISN
        /// becomes idnumber, and the card's RegNum and DocDate become the registration number.
        /// </summary>
        private static async Task<Document30> CreateDocumentAsync(EdRcOut rc, List<DocTransfer30> docTransfers, OutPackageCreatorParams createParams)
        {
            Document30 result = new Document30();

            // The writer alias is taken from the first addressee only, and only when
            // ShouldFillAlias is set and that alias is non-empty.
            if ((createParams.ShouldFillAlias) && !String.IsNullOrEmpty(createParams.AddressList.FirstOrDefault()?.AliasName))
                result.Writer = new Writer30(createParams.AddressList.FirstOrDefault().AliasName);
            result.idnumber = createParams.Document.Isn.ToString();
            result.type = 0;
            // kind defaults from settings and can be overridden by an SMDO document-kind rubric;
            // see CreateKindAsync.
            result.kind = await CreateKindAsync(rc.Rubrics, createParams.IsOais);
            result.pages = CreatePages(rc.Consist);
            // An empty or whitespace-only Contents is replaced by a fixed placeholder, so title is
            // never blank.
            result.title = string.IsNullOrWhiteSpace(createParams.Document.Contents) ? "содержание не указано" : createParams.Document.Contents;
            result.RegNumber = new RegNumber30
            {
                Value = rc.RegNum,
                Regdate = rc.DocDate.ToString("yyyy-MM-dd")
            };
            if (createParams.Document.Type == MessageType.DocumentAnswer)
            {
                result.DocParent = await CreateDocParentAsync(rc);
            }

            // Flag is 1 only when the security note, after trimming, starts with "СМДО_". For
            // example "  СМДО_x" gives 1, while an empty note or any other prefix gives 0.
            int flag = string.IsNullOrEmpty(rc.Security.Note)
                ? 0
                : rc.Security.Note.Trim().StartsWith("СМДО_") ? 1 : 0;

            Confident30 confident = new Confident30
            {
                Value = rc.Security.Name,
                Flag = flag,
            };
            // Numcopy depends on the flag just computed, so it is set after the initializer rather
            // than inside it.
            confident.Numcopy = CreateNumcopy(rc.Specimen, confident.Flag);

            result.Confident = confident;


            result.DocTransfer = docTransfers;
            // The author entries carry the localized name of the current organization, looked up
            // by the id in settings.
            string currentOrganizName = DictionaryOrganization.Instance.GetLocalizedName(SharedSettings.Current.CurrentOrganizationId);
            result.Author = CreateAuthor(rc, currentOrganizName);
            return result;
        }

        /// <summary>
        /// The additional-materials body always holds exactly one folder.
        /// </summary>
        private static async Task<AddDocuments30> CreateAddDocumentAsync(EdRcOut rc, List<DocTransfer30> docTransfers)
        {
            Folder30 folder = await CreateFolderAsync(rc, docTransfers);
            AddDocuments30 result = new AddDocuments30
            {
                Folder = new List<Folder30>
                {
                     folder
                }
            };
            return result;
        }

        /// <summary>
        /// Both async parts run in order: the add type first, then the referred card, which may
        /// trigger a second card load.
        /// </summary>
        private static async Task<Folder30> CreateFolderAsync(EdRcOut rc, List<DocTransfer30> docTransfers)
        {
            Folder30 result = new Folder30
            {
                Contents = CreateContents(rc.Contents),
                Add_type = await CreateAddTypeAsync(rc.Rubrics),
                DocTransfer = docTransfers,
                Note = CreateNote(rc.Note),
                Referred = await CreateReferredAsync(rc),
            };

            return result;
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string, so null, empty and whitespace-only
        /// contents all get the capitalised placeholder.
        /// </summary>
        private static string CreateContents(object contents)
        {
            string result = Convert.ToString(contents);
            if (string.IsNullOrWhiteSpace(result))
            {
                result = "Содержание не указано";
            }
            return result;
        }

        /// <summary>
        /// Starts from the default rubric index code in settings. The first non-node rubric whose
        /// parent ISN matches the rubric named "СМДО_Виды доп.материалов" overrides it with the
        /// last character of its index. Example: index "A.3" → "3" → 3. A non-digit result makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private static async Task<int> CreateAddTypeAsync(List<Rubric_CL> rubricList)
        {
            string result = SharedSettings.Current.DefaultAdditionalDocRubricIndexCode;
            foreach (Rubric_CL rubric in rubricList)
            {
                if (!rubric.IsNode)
                {
                    // The rubric lookup query runs once per non-node rubric until a match is
                    // found.
                    string rubricPI = await SqlQueriesCustom.GetRubrByNameAsync("СМДО_Виды доп.материалов");
                    if ((rubric.ParentIsn?.ToString() ?? "").EqualsIgnoreCase(rubricPI))
                    {
                        result = Convert.ToString(rubric.Index);
                        result = result.Substring(result.Length - 1);
                        break;
                    }
                }
            }
            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Returns null for a blank note, so no Note30 object is attached to the folder.
        /// </summary>
        private static Note30 CreateNote(object note)
        {
            Note30 result = null;
            string noteStr = Convert.ToString(note);
            if (!string.IsNullOrWhiteSpace(noteStr))
            {
                result = new Note30
                {
                    Value = noteStr
                };
            }

            return result;
        }

        /// <summary>
        /// Walks every link and loads the parent card for each non-FREE link of the configured
        /// additional-document link type. A later match overwrites an earlier one, so the last
        /// matching link wins. CheckMessageeTypeAsync has already required such a link, so
        /// CreateSubject can read RegNumber from the result.
        /// </summary>
        private static async Task<Referred30> CreateReferredAsync(EdRcOut rc)
        {
            Referred30 result = new Referred30();

            for (int i = 0; i < rc.LinkRefs.Count; i++)
            {
                EdLinkCard linkRef = rc.LinkRefs[i];
                if ((!linkRef.RcKind.EqualsIgnoreCase("FREE"))
                    && linkRef.TypeLink.Isn == SharedSettings.Current.CurrentAdditionalDocLinkIsn)
                {
                    Referred30 reffered = new Referred30();

                    EdRcOut rcLink = await Hatiko.CurrentProvider.GetEdRcOutAsync(linkRef.ParentRcIsn);

                    reffered.IdNumber = Convert.ToString(rcLink.Isn);
                    // Retype is always "1" here, and the registration date is written as
                    // yyyy-MM-dd.
                    reffered.Retype = "1";
                    RegNumber30 regNumber = new RegNumber30
                    {
                        Value = Convert.ToString(rcLink.RegNum),
                        Regdate = rcLink.DocDate.GetString("yyyy-MM-dd"),
                    };
                    reffered.RegNumber = regNumber;

                    result = reffered;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the SMDO_DOCPARENT additional property and splits it on '|'. With EAPI it is read
        /// from the card's AddProps. Otherwise it is fetched with a query filtered by the card ISN.
        /// </summary>
        private static async Task<DocParent30> CreateDocParentAsync(EdRcOut rc)
        {
            string[] smdoDocParent = null;

            if (Hatiko.ApiKind == DeloApiKind.EAPI)
            {
                foreach (EdAddProp addProp in rc.AddProps)
                {
                    if (addProp.APIName.EqualsIgnoreCase(ArNames.SMDO_DOCPARENT))
                    {
                        smdoDocParent = addProp.ValueAsStr.Split('|');
                        break;
                    }
                }
            }
            else
            {
                string value = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(
                   "{arRcValuesPg(filter:{and:{isnRc:{equal:{value:" + rc.Isn + "}}}}){items{" + ArNames.SMDO_DOCPARENT + "}}}");
                smdoDocParent = value.Split('|');
            }

            // Only the EAPI path can leave this null, when no property with that API name exists.
            if (smdoDocParent == null)
                throw new CustomException("Передача сведений для документа-ответа невозможна - не найден дополнительный реквизит \"" + ArNames.SMDO_DOCPARENT + "\".");

            // Requires exactly seven parts with the first four non-blank. For example "a|b|c|d|||"
            // passes, while "a|b|c" or "a||c|d|e|f|g" fail with NO_FULL_DATA_IN_SMDO_DOCPARENT.
            if (!(smdoDocParent.Length == 7 &&
                !string.IsNullOrWhiteSpace(smdoDocParent[0]) &&
                !string.IsNullOrWhiteSpace(smdoDocParent[1]) &&
                !string.IsNullOrWhiteSpace(smdoDocParent[2]) &&
                !string.IsNullOrWhiteSpace(smdoDocParent[3])))
                throw new CustomException("Передача сведений для документа-ответа невозможна - не " +
                $"хватает данных в дополнительном реквизите \"{ArNames.SMDO_DOCPARENT}\".", ErrorCode.NO_FULL_DATA_IN_SMDO_DOCPARENT);

            DocParent30 docParent = new DocParent30(smdoDocParent);
            return docParent;
        }

        #endregion Create XML objects

        /// <summary>
        /// Maps addressees to package addressees by case-insensitive SMDO code. OAIS entries use
        /// the procedure's SmdoCode, while organizations use organization.id together with the full
        /// name. Unmatched codes are skipped, but if none match this throws, which stops the build
        /// before any file is unloaded.
        /// </summary>
        private static List<OutDocumentAdressate> GetAddresates(List<Addressee> addressList, bool isOais)
        {
            List<OutDocumentAdressate> result = new List<OutDocumentAdressate>();

            foreach (Addressee address in addressList)
            {
                if (isOais)
                {
                    AdministrativeProcedure org = DictionaryLogic.NcesAPList.Where(x => ((x.SmdoCode != null) && x.SmdoCode.ToLower() == address.SmdoCode.ToLower())).FirstOrDefault();
                    if (org != null)
                    {
                        result.Add(new OutDocumentAdressate(org.SmdoCode, org.FullName));
                    }

                }
                else
                {
                    Subscriber org = DictionaryLogic.NcesOrganizationsList.Where(x => ((x.smdoCode != null) && x.smdoCode.ToLower() == address.SmdoCode.ToLower() && x.IsReal == true)).FirstOrDefault();
                    if (org != null)
                    {
                        result.Add(new OutDocumentAdressate(org.organization.id, org.FullName));
                    }
                }
            }

            if (result.Count == 0)
                throw new Exception("Адресаты " + (isOais ? "ОАИС" : "") + " не найдены в справочнике НЦЭУ АП и ЭУ по коду СМДО.");

            return result;
        }

        /// <summary>
        /// Keeps the order of rc.Files, not the order of the checked list, and numbers only the
        /// checked files. Example: card files A, B, C with A and C checked → A gets 1/"attach1", C
        /// gets 2/"attach2". Each file carries the error list of its matching attached-file entry.
        /// </summary>
        private static async Task<List<FileWithEdsModel>> GetFileslistAsync(EdRcOut rc, OutPackageCreatorParams createParams)
        {
            List<FileWithEdsModel> result = new List<FileWithEdsModel>();

            int counter = 1;

            List<int> isnList = createParams.Document.AttachedFileList.Where(x => x.IsChecked).Select(x => x.IsnRefFile).ToList();

            foreach (EdFile rcFile in rc.Files)
            {
                int fileIsn = rcFile.Isn;

                if (isnList.Contains(fileIsn))
                {
                    FileOut docFile = createParams.Document.AttachedFileList.FirstOrDefault(x => x.IsnRefFile == rcFile.Isn);

                    FileWithEdsModel filesWithSigs = await GetFileWithEdsAsync(rc, rcFile, createParams.PathToUnloadedFiles, counter, docFile.ErrorList, createParams.IsOais);
                    result.Add(filesWithSigs);
                    counter++;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends OAIS messages to the OAIS logger and all others to the user sender logger.
        /// </summary>
        private static void Log(string message, bool isOais)
        {
            if (isOais)
                OutOaisLogger.Instance.Write(message);
            else
                UserSenderLogger.Instance.Write(message);
        }

        /// <summary>
        /// Unloads one card file, renames it to its sanitized description, and measures and hashes
        /// it. It also collects the signatures that pass the official and kind checks. The
        /// extension of the description must exist in the file type dictionary, compared
        /// case-insensitively.
        /// </summary>
        private static async Task<FileWithEdsModel> GetFileWithEdsAsync(EdRcOut rc, EdFile rcFile, string folderPath, int orderNumber, List<FileOutError> errorsList, bool isOais)
        {
            FileWithEdsModel result = new FileWithEdsModel
            {
                Isn = Convert.ToInt32(rcFile.Isn)
            };

            string fileDesct = Convert.ToString(rcFile.Descript);

            result.Name = fileDesct.ReplaceInvalidFileNameChars("_");

            string extension = Path.GetExtension(fileDesct);

            FileType fileType = DictionaryLogic.NcesFileTypeList.FirstOrDefault(x => (x.extension?.ToLower() == extension.ToLower()));
            if (fileType == null)
                throw new Exception("Расширение файла не найдено в справочниках, имя файла: " + rcFile.Descript);

            result.FileType = fileType;
            result.OrderNum = orderNumber;
            result.ReferenceId = "attach" + orderNumber;

            var fileName = Convert.ToString(rcFile.Name);

            var newFileName = result.Name;
            var tempPath = Path.Combine(folderPath, fileName);
            var resultPath = Path.Combine(folderPath, newFileName);

            // A file already sitting at the target name means two selected files share a
            // description. This is reported as DUPLICATE_FILES_TO_SEND before anything is
            // unloaded.
            if (File.Exists(resultPath))
                throw new CustomException("В документе есть файлы с одинаковыми именами: " + newFileName, ErrorCode.DUPLICATE_FILES_TO_SEND);



            Log(Directory.Exists(folderPath) ? $"Директория {folderPath} существует" : $"Директория {folderPath} не существует", isOais);
            // Up to 20 attempts. tries is decremented before each attempt, so the attempts run
            // with 19 down to 0 remaining. On the attempt that reaches 0, tryAgain is cleared and
            // any error is rethrown from the catch; success clears tryAgain earlier.
            int tries = 20;
            bool tryAgain = true;
            var expStr = "";
            while (tryAgain)
            {
                --tries;
                if (tries <= 0) tryAgain = false;
                try
                {
                    Log($"Начало выгрузки файла - {fileName} (файл {newFileName}), РК №{rc.RegNum} от {rc.DocDate.ToShortDateString()}. Попыток осталось - {tries}", isOais);

                    await Hatiko.CurrentProvider.UnloadFileClassicAsync(rc.Isn, rcFile.Isn, folderPath);

                    // The unloaded name is not assumed. SearchFileName finds it by the card file's
                    // base name, and expStr keeps the last name found for the rename after the
                    // loop.
                    expStr = SearchFileName(rcFile.Name, folderPath);
                    var exportPath = Path.Combine(folderPath, expStr);
                    if (File.Exists(exportPath))
                    {
                        tryAgain = false;
                        Log($"Файл выгружен по пути {exportPath}.", isOais);
                    }
                    else
                        Log($"Файл не выгружен по пути {exportPath}. Файл - {newFileName}, РК - {rc.RegNum} от {rc.DocDate.ToShortDateString()}", isOais);

                    // Throwing inside the try routes a missing file into the catch, so it counts
                    // as a failed attempt and is retried.
                    if (!File.Exists(exportPath))
                        throw new CustomException($"Возникла ошибка при выгрузке файла: isn - {result.Isn}, имя - {result.Name}", ErrorCode.FILE_NOT_FOUND);

                    exportPath = null;
                }
                catch (Exception e)
                {
                    var exp = e;
                    Log($"Ошибка выгрузки файла - {fileName} - {newFileName}, РК - {rc.RegNum} от {rc.DocDate.ToShortDateString()}. Попыток осталось - {tries}. Ошибка - {exp}", isOais);
                    if (tries <= 0) { throw exp; }
                }
            }


            // The folder listing is logged only as a diagnostic trace; nothing below reads it.
            if (Directory.Exists(folderPath))
            {
                string[] files = Directory.GetFiles(folderPath);
                Log("Файлы в директории", isOais);
                foreach (var path in files)
                    Log(path, isOais);
            }

            try
            {
                var oldFileResultPath = Path.Combine(folderPath, expStr);
                // Moves the unloaded file to the description-based name. On failure the error is
                // rethrown with the description and stack trace added to the message.
                File.Move(oldFileResultPath, resultPath);
            }
            catch (Exception e)
            {
                var exp = e;
                throw new Exception($"{exp.Message}.\r\n Имя файла - {rcFile.Descript}.\r\n Stack - {exp.StackTrace}");
            }

            // Size and hash are taken from the renamed file on disk, so they describe exactly the
            // bytes at result.Path.
            FileInfo fileInfo = new FileInfo(resultPath);
            result.Size = fileInfo.Length;

            result.Hash = BeltCalculator.CalcBeltOfFile(resultPath);

            result.Path = resultPath;
            result.ErrorsList = errorsList;


            Log($"файл {result.Name}, ISN: {result.Isn}, размер {result.Size}, HASH {result.Hash}", isOais);

            // Each signature's content is fetched and parsed. The signer is the first
            // comma-separated part of the signer info, and the time comes from the signature
            // content, falling back to the card's sign date. It is stored as a UTC string. A
            // missing SignKind gives KindIsn 0.
            foreach (EdEds rcFiEds in rcFile.EDSes)
            {
                try
                {
                    EdsModel edsm = new EdsModel();
                    edsm.Isn = rcFiEds.Isn;
                    edsm.KindIsn = rcFiEds.SignKind == null ? 0 : rcFiEds.SignKind.Isn;                    

                    edsm.Content = await Hatiko.CurrentProvider.GetEdsContentAsync(rc.Isn, rcFile.Isn, rcFiEds.Isn);
                    string signerInfo;
                    DateTime? signDate;
                    string serialFromContent;
                    PkcsUtils.ExtractSignerInfoAndSigningTime(edsm.Content, out signerInfo, out signDate, out serialFromContent);
                    string serial = signerInfo?.Split(',')?.FirstOrDefault();

                    if (!signDate.HasValue)
                        signDate = rcFiEds.SignDate;

                    edsm.Signer = serial;
                    edsm.SignTime = signDate?.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    edsm.Hash = BeltCalculator.CalcBeltOfContent(edsm.Content);
                    edsm.OwnerFullName = rcFiEds.Certificate_Owner;

                    // Only official signatures of an allowed kind are kept. Any exception is
                    // logged and that signature skipped, so a file can end with none and then fail
                    // the unsigned-files check.
                    if (CheckEdsIsOfficial(edsm.Content))
                    {
                        if (CheckEdsKind(rcFiEds))
                        {
                            result.Edses.Add(edsm);
                        }
                    }

                }
                catch (Exception e)
                {
                    Log($"Ошибка получения ЭЦП (ISN {rcFiEds.Isn}) файла {result.Name}, РК №{rc.RegNum}. Ошибка - {e}", isOais);
                }

            }

            return result;
        }

        /// <summary>
        /// Returns the first file in the folder whose name contains the base name of name, or ""
        /// when none does. Folder.Length + 1 strips the folder and one separator from each full
        /// path. An empty result makes the caller's combined path the folder itself, so File.Exists
        /// is false and the attempt is retried.
        /// </summary>
        public static string SearchFileName(string name, string folder)
        {
            string[] files = Directory.GetFiles(folder);
            string mask = Path.GetFileNameWithoutExtension(name);
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = files[i].Substring(folder.Length + 1);
                if (files[i].Contains(mask))
                {
                    return files[i];
                }
            }
            return "";
        }

        #region Checks

        /// <summary>
        /// Runs the checks in a fixed order: file list limits and errors, message-type
        /// requirements, per-file signature counts, then unsigned files. CheckEdsCount may trim
        /// signature lists or cancel on the user's answer before the unsigned check runs.
        /// </summary>
        private static async Task CheckFilesAndMesageTypeAndEdsAsync(EdRcOut rc, List<FileWithEdsModel> filesList, OutPackageCreatorParams createParams)
        {
            CheckFiles(filesList, createParams.AddressList);

            await CheckMessageeTypeAsync(rc, createParams.Document.Type);

            foreach (FileWithEdsModel file in filesList)
            {
                CheckEdsCount(file, createParams.IsOais);
            }

            List<string> unsignedFileList = filesList.Where(x => x.Edses.Count == 0 || x.Edses == null).Select(y => y.Name).ToList();

            if (unsignedFileList.Count > 0)
            {
                // The extra wording appears only when SendOnlySomeSigns restricts which signature
                // kinds are kept.
                string sigKindText = SharedSettings.Current.SendOnlySomeSigns ? " с видом \"Утверждающая\"" : String.Empty;
                String msg = $"Следующие файлы не подписаны ЭЦП от ГосСУОК{ sigKindText }:\r\n\r\n{string.Join(", \r\n", unsignedFileList)}";

                throw new CustomException(msg, ErrorCode.SOME_FILES_NOT_SIGNED);
            }
        }

        /// <summary>
        /// Rejects an empty selection, more than 20 files, disallowed extensions when addressee
        /// "Org12983" is checked, files carrying errors, and more than 1048576000 bytes in total
        /// (1000 × 1048576, reported as 1000 MB).
        /// </summary>
        private static void CheckFiles(List<FileWithEdsModel> filesList, List<Addressee> addressList)
        {
            if (filesList.Count == 0)
                throw new CustomException("Для отправки не выбрано ни одного файла.", ErrorCode.NO_FILES_SELECTED);

            if (filesList.Count() > 20)
                throw new CustomException(string.Format("Количество выбранных для отправки файлов ({0}) превышает максимально допустимое ({1}).",
                    filesList.Count(), 20), ErrorCode.FILES_COUNT_OVER_LIMIT);


            var addrDocNRPA = addressList.FirstOrDefault(x => x.IsChecked == true && x.SmdoCode.EqualsIgnoreCase("Org12983"));
            if (addrDocNRPA != null && filesList.Select(x => Path.GetExtension(x.Name)?.ToLower()).Any(x => !SharedVariables.AIS_NRPA_EXTS.Contains(x)))
            {
                throw new CustomException($@"Отправка файлов адресату 'АИС НРПА' возможна только в формате .doc, .docx и .pdf.", ErrorCode.FILES_WITH_ERRORS_SELECTED);
            }

            // If every file with errors has only NameDuplication errors, it fails only when names
            // actually repeat among those files; otherwise sending proceeds. Any other error kind
            // always fails, listing NameWithErrors for each affected file.
            IEnumerable<FileWithEdsModel> filesListWithErrs = filesList.Where(x => x.ErrorsList.Count > 0);
            if (filesListWithErrs.Count() > 0)
            {
                bool isFilesOutWithOnlyDupsError = IsFilesOutWithOnlyError(filesListWithErrs, FileOutError.NameDuplication);
                if (isFilesOutWithOnlyDupsError)
                {
                    IEnumerable<string> dupsFileOuts = filesListWithErrs.GroupBy(x => x.Name).Where(x => x.Count() > 1).Select(x => x.Key);
                    if (dupsFileOuts.Count() > 0)
                    {
                        throw new CustomException(
                            $@"Для отправки выбраны одноимённые файлы:{Environment.NewLine}{Environment.NewLine}{string.Join(Environment.NewLine,
                                    dupsFileOuts)}", ErrorCode.DUPLICATE_FILES_TO_SEND);
                    }
                }
                else
                {
                    throw new CustomException(
                        $@"Для отправки выбраны файлы с ошибками:{Environment.NewLine}{Environment.NewLine}{string.Join(Environment.NewLine,
                            filesListWithErrs.Select(x => x.NameWithErrors))}", ErrorCode.FILES_WITH_ERRORS_SELECTED);
                }
            }

            if (filesList.Sum(x => x.Size) > 1048576000L)
                throw new CustomException(string.Format("Общий размер выбранных для отправки файлов превышает максимально допустимый ({0} МБ).",
                    1000), ErrorCode.FILES_SIZE_OVER_LIMIT);
        }

        /// <summary>
        /// Only answers and additional materials are checked; a plain Document passes without
        /// checks. An answer needs a non-empty SMDO_DOCPARENT property. On the non-EAPI path a
        /// failing query is swallowed and treated the same as a missing value.
        /// </summary>
        private static async Task CheckMessageeTypeAsync(EdRcOut rc, MessageType type)
        {
            bool checkOk = false;

            if (type == MessageType.DocumentAnswer)
            {
                if (Hatiko.ApiKind == DeloApiKind.EAPI)
                {
                    foreach (EdAddProp addProp in rc.AddProps)
                    {
                        if (addProp.APIName.EqualsIgnoreCase(ArNames.SMDO_DOCPARENT))
                        {
                            if (string.IsNullOrEmpty(addProp.ValueAsStr))
                                break;
                            checkOk = true;
                            break;
                        }
                    }
                }
                else
                {
                    try
                    {
                        string arVal = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(
                                        "{arRcValuesPg(filter:{and:{isnRc:{equal:{value:" + rc.Isn + "}}}}){items{" + ArNames.SMDO_DOCPARENT + "}}}");
                        if (!string.IsNullOrEmpty(arVal)) checkOk = true;
                    }
                    catch { }
                }
                if (!checkOk)
                    throw new CustomException($"Документ не может быть отправлен с типом сообщения \"документ-ответ\" (в РК документа отсутствует или не заполнен дополнительный реквизит \"{ArNames.SMDO_DOCPARENT}\").", ErrorCode.NO_REACT);
            }
            else if (type == MessageType.AddDocuments)
            {
                // Additional materials need the card's document group code to equal the configured
                // one, and at least one non-FREE link of the configured link type. This is the
                // same link rule CreateReferredAsync uses.
                if (rc.DocGroupDCode.EqualsIgnoreCase(SharedSettings.Current.CurrentAdditionalDocGroupDCode))
                {
                    foreach (EdLinkCard link in rc.LinkRefs)
                    {
                        if (link.TypeLink.Isn == SharedSettings.Current.CurrentAdditionalDocLinkIsn && (!link.RcKind.EqualsIgnoreCase("FREE")))
                        {
                            checkOk = true;
                            break;
                        }
                    }
                }
                if (!checkOk)
                    throw new CustomException($"Документ не может быть отправлен с типом сообщения \"доп. материалы\" (документ не принадлежит группе \"{SharedSettings.Current.CurrentAdditionalDocGroupName}\" или в РК документа отсутствует связка \"{SharedSettings.Current.CurrentAdditionalDocLinkName} - {SharedSettings.Current.CurrentAdditionalDocPareLinkName}\").", ErrorCode.NO_REACT);
            }
        }

        private static bool CheckEdsIsOfficial(string edsContent)
        {
            bool result = CriptoUtils.IsOfficialEdsBase64(edsContent);
            return result;
        }

        /// <summary>
        /// When SendOnlySomeSigns is on, only kinds 0 and 3 pass. A signature with no kind at all
        /// passes in every case, as does any signature when the setting is off.
        /// </summary>
        private static bool CheckEdsKind(EdEds eds)
        {
            if (SharedSettings.Current.SendOnlySomeSigns)
            {
                if (eds.SignKind != null)
                {
                    if (eds.SignKind.Isn == 0 || eds.SignKind.Isn == 3)
                    {
                        return true;
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When a file has more than MAX_EDS_COUNT_IN_DOCUMENT signatures, a non-OAIS send asks the
        /// user yes/no, and "no" throws CancelException. OAIS trims without asking. The first
        /// signatures in card order are kept. Example: with a limit of 5 and 7 signatures, the last
        /// 2 are removed.
        /// </summary>
        private static void CheckEdsCount(FileWithEdsModel file, bool isOais)
        {
            string sigKindText = SharedSettings.Current.SendOnlySomeSigns
                ? " с видом \"Утверждающая\" и \"Не определена\""
                : String.Empty;

            if (file.Edses.Count() > Constants.MAX_EDS_COUNT_IN_DOCUMENT)
            {
                if (!isOais)
                {
                    string edsCountMessage = string
                       .Format("Количество ЭЦП{0} у файла \"{1}\" ({2}) превышает максимально допустимое ({3}).",
                           sigKindText, file.Name, file.Edses.Count(), Constants.MAX_EDS_COUNT_IN_DOCUMENT);
                    var result = DialogFactory.ShowDialogThreaded($@"{edsCountMessage}{Environment.NewLine}Будет отправлено ЭЦП: { 
                        Constants.MAX_EDS_COUNT_IN_DOCUMENT}{Environment.NewLine}Продолжить?", MelviliaMsgBoxButtonSet.YesNo);
                    if(!result) throw new CancelException(ErrorCode.CANSEL);
                }

                file.Edses.RemoveRange(Constants.MAX_EDS_COUNT_IN_DOCUMENT,
                    (file.Edses.Count() - Constants.MAX_EDS_COUNT_IN_DOCUMENT));
            }
        }

        /// <summary>
        /// Returns true only if no file has an error of another kind. A file with an empty error
        /// list does not make it false.
        /// </summary>
        private static bool IsFilesOutWithOnlyError(IEnumerable<FileWithEdsModel> filesOut, FileOutError fileErrorKind)
        {
            foreach (FileWithEdsModel fileOut in filesOut)
            {
                if (fileOut.ErrorsList.Any(x => x != fileErrorKind))
                    return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// The default is "Административная процедура" for OAIS whatever the setting. Otherwise it
        /// is CurrentRubric, or "Письмо" when that is empty. A non-node rubric under "СМДО_Виды
        /// документов" named "СМДО_X", where X is a known doc kind, overrides this with X, for OAIS
        /// too.
        /// </summary>
        internal static async Task<string> CreateKindAsync(List<Rubric_CL> rubricList, bool isOais)
        {
            string result = string.IsNullOrEmpty(SharedSettings.Current.CurrentRubric) ? isOais ? "Административная процедура" : "Письмо" : isOais ? "Административная процедура" : SharedSettings.Current.CurrentRubric;
            foreach (Rubric_CL rubric in rubricList)
            {
                if (!rubric.IsNode)
                {
                    string rubricPI = await SqlQueriesCustom.GetRubrByNameAsync("СМДО_Виды документов");
                    if ((rubric.ParentIsn?.ToString() ?? "").EqualsIgnoreCase(rubricPI))
                    {
                        string rubricName = Convert.ToString(rubric.Name);
                        if (rubricName.StartsWith("СМДО_"))
                        {
                            string nameWitoutSmdo = rubricName.Substring(5);
                            if (DictionaryLogic.IsDocKindExist(nameWitoutSmdo))
                            {
                                result = nameWitoutSmdo;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Takes the first digit run that begins with 1-9, so "  3 л." → 3 and "012" → 12. With no
        /// such run it falls back to CurrentConsist from settings. At most nine digits are kept, so
        /// "12345678901" → 123456789.
        /// </summary>
        private static int CreatePages(object consist)
        {
            string result = Regex.Match(Convert.ToString(consist).TrimStart(), @"[1-9][0-9]*").Value;
            if (string.IsNullOrEmpty(result))
            {
                result = Convert.ToString(SharedSettings.Current.CurrentConsist);
            }
            if (result.Length > 9)
            {
                result = result.Substring(0, 9);
            }
            int countOfPages;
            if (!int.TryParse(result, out countOfPages))
                return int.MaxValue;
            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Documents and answers get an "Исх. " or "Вх. " prefix by card kind; other kinds use
        /// documentInfo alone. Additional materials are titled from the referred card, with its
        /// yyyy-MM-dd date reformatted to dd.MM.yyyy. The subject is also written onto message.
        /// </summary>
        private static string CreateSubject(Envelop30 message, MessageType messageType, SylaVia.RcType docKind, string documentInfo)
        {
            string subject;
            switch (messageType)
            {
                case MessageType.Document:
                case MessageType.DocumentAnswer:
                    switch (docKind)
                    {
                        case RcType.Исходящий:
                            subject = "Исх. " + documentInfo;
                            break;
                        case RcType.Входящий:
                            subject = "Вх. " + documentInfo;
                            break;
                        default:
                            subject = documentInfo;
                            break;
                    }

                    break;
                case MessageType.AddDocuments:
                    subject = "Дополнительные материалы к № " + message.Body.AddDocuments.Folder[0].Referred.RegNumber.Value + " от " +
                        message.Body.AddDocuments.Folder[0].Referred.RegNumber.Regdate.GetDateTime(default(DateTime)).GetString("dd.MM.yyyy");
                    break;
                default:
                    subject = documentInfo;
                    break;
            }
            message.subject = subject;
            return subject;
        }

        /// <summary>
        /// Only flagged documents carry a copy count. A blank specimen becomes "1", and otherwise
        /// the trimmed text is used. Unflagged documents get null.
        /// </summary>
        private static string CreateNumcopy(object specimen, int flag)
        {
            string result = null;
            if (flag == 1)
            {
                result = Convert.ToString(specimen);
                result = String.IsNullOrWhiteSpace(result) ? "1" : result.Trim();
            }
            return result;
        }

        /// <summary>
        /// An incoming card gets one author per correspondent, indexed by position. An outgoing
        /// card gets a single author at index 0. Any other card kind yields an empty list.
        /// </summary>
        private static List<Author30> CreateAuthor(EdRcOut rc, string currentOrganizName)
        {
            List<Author30> result = new List<Author30>();
            switch (rc.Kind)
            {
                case RcType.Входящий:
                    for (int i = 0; i < rc.Corresps.Count; i++)
                    {
                        result.Add(new Author30(rc, currentOrganizName, i));
                    }
                    break;
                case RcType.Исходящий:
                    result.Add(new Author30(rc, currentOrganizName, 0));
                    break;
            }
            return result;
        }

        #endregion
    }
}
