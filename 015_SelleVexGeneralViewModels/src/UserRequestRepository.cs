/*
 * Stores and queries UserRequest records through Entity Framework contexts of
 * MelviliaDatabaseContext. Writers build a UserRequest together with its request and response
 * UserRequestData bodies. They stamp it with the current time, the machine name, the current user
 * id and the numeric HTTP status, then save the whole graph with one SaveChanges. Readers filter
 * by document id, package id, parent id or message guid, and split rows into outgoing and incoming
 * by comparing RequestKind with the _400 and _100 members. Most methods open and dispose their own
 * context, while a few work inside a context the caller owns and leave it open.
 */
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace SelleVex.GeneralViewModels
{
    /// <summary>
    /// Holds no state of its own, so each call is independent. A method either creates a
    /// short-lived context that is disposed before it returns, or uses a context passed in by the
    /// caller and never disposes it.
    /// </summary>
    public static class UserRequestRepository
    {
        /// <summary>
        /// Adds the entity and any related objects it references, then saves at once; an exception
        /// from SaveChanges propagates to the caller and nothing is kept.
        /// </summary>
        public static void Insert(UserRequest request) 
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                db.UserRequests.Add(request);
                db.SaveChanges();
            }
        }     
        /// <summary>
        /// Returns the stored response body of the first kind-400 request for a package, or null
        /// when no such row exists or the row has no linked Response.
        /// </summary>
        public static async Task<string> Get_FolderIn_PackageResponseAsync(string packageId)
        {
            string responseData;
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                // Faster is an extension applied to the context before the query runs; its effect
                // is defined outside this class.
                db.Faster();
                // Include("Response") loads the response row in the same query, so Response.Data
                // can be read without a second round trip. The package id is compared
                // case-insensitively and only rows of kind _400 qualify.
                var val = await db.UserRequests.Include("Response")
                    .FirstOrDefaultAsync(x => packageId.Equals(x.PackageId, StringComparison.OrdinalIgnoreCase) && x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу);
                // The string is copied out while the context is still open; the null-conditional
                // chain turns a missing row or missing response into a null result instead of an
                // exception.
                responseData = val?.Response?.Data;
            }
            return responseData;
        }
        /// <summary>
        /// Returns view models for one document id, filtered by direction. Outgoing keeps kinds
        /// below _400 and incoming keeps _400 and above. Any other SourceFolder value yields an
        /// empty list.
        /// </summary>
        public static IEnumerable<UserRequest_ViewModel> GetByMessageId(SourceFolder sourceFolder, int messageId) 
        {
            List<UserRequest_ViewModel> res = new List<UserRequest_ViewModel>();
            UserRequest_ViewModel t;
            using (MelviliaDatabaseContext datacontext = new MelviliaDatabaseContext())
            {
                // Projecting into an anonymous type limits the SELECT to these columns and keeps
                // navigation properties out. ToList runs the query before view models are built,
                // because LINQ to Entities cannot call a constructor with parameters. Rows with a
                // null document id never equal messageId and are skipped.
                var db = datacontext.UserRequests.Where(e => e.MelviliaDocumentId == messageId).Select(e => new
                {
                    Id = e.Id,
                    MelviliaDocumentId = e.MelviliaDocumentId,
                    RequestTYPE = e.RequestTYPE,
                    MESSAGE_GUID = e.MESSAGE_GUID,
                    PackageId = e.PackageId,
                    MelviliaFileId = e.MelviliaFileId,
                    AttachmentsId = e.AttachmentsId,
                    IsError = e.IsError,
                    ErrorCode = e.ErrorCode,
                    ErrorText = e.ErrorText,
                    UserIdMELVILIA = e.UserIdMELVILIA,
                    RequestDATE = e.RequestDATE,
                    ConfirmId = e.ConfirmId,
                    SenderId = e.SenderId
                }).ToList();
                foreach (var item in db)
                {
                    // The view model is built for every row before the direction test, and rows
                    // that fail the test simply discard it.
                    t = new UserRequest_ViewModel(item.Id, item.MelviliaDocumentId, item.RequestTYPE, item.MESSAGE_GUID, item.PackageId, item.MelviliaFileId, item.AttachmentsId, item.IsError, item.ErrorCode, item.ErrorText, item.UserIdMELVILIA, item.RequestDATE, item.ConfirmId, item.SenderId);
                    // The direction split relies on the declaration order of the RequestKind
                    // underlying values, not on a separate direction column.
                    switch (sourceFolder)
                    {
                        case SourceFolder.Исходящие:
                            // A row whose kind is exactly _400 fails this strict test, so it never
                            // appears among outgoing rows.
                            if (item.RequestTYPE < RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу) res.Add(t);
                            break;
                        case SourceFolder.Входящие:
                            // The >= test makes _400 itself the first incoming kind; together with
                            // the branch above, each row lands in exactly one direction.
                            if (item.RequestTYPE >= RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу) res.Add(t);
                            break;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Same projection as GetByMessageId, but keeps only rows whose kind equals _400, whatever
        /// their direction.
        /// </summary>
        public static IEnumerable<UserRequest_ViewModel> GetByMessageId400(int messageId) 
        {
            List<UserRequest_ViewModel> res = new List<UserRequest_ViewModel>();
            UserRequest_ViewModel t;
            using (MelviliaDatabaseContext datacontext = new MelviliaDatabaseContext())
            {
                var db = datacontext.UserRequests.Where(e => e.MelviliaDocumentId == messageId).Select(e => new
                {
                    Id = e.Id,
                    MelviliaDocumentId = e.MelviliaDocumentId,
                    RequestTYPE = e.RequestTYPE,
                    MESSAGE_GUID = e.MESSAGE_GUID,
                    PackageId = e.PackageId,
                    MelviliaFileId = e.MelviliaFileId,
                    AttachmentsId = e.AttachmentsId,
                    IsError = e.IsError,
                    ErrorCode = e.ErrorCode,
                    ErrorText = e.ErrorText,
                    UserIdMELVILIA = e.UserIdMELVILIA,
                    RequestDATE = e.RequestDATE,
                    ConfirmId = e.ConfirmId,
                    SenderId = e.SenderId
                }).ToList();
                foreach (var item in db)
                {
                    t = new UserRequest_ViewModel(item.Id, item.MelviliaDocumentId, item.RequestTYPE, item.MESSAGE_GUID, item.PackageId, item.MelviliaFileId, item.AttachmentsId, item.IsError, item.ErrorCode, item.ErrorText, item.UserIdMELVILIA, item.RequestDATE, item.ConfirmId, item.SenderId);
                    // The single-case switch works as an equality filter applied in memory; every
                    // row for the document is still loaded first.
                    switch (item.RequestTYPE)
                    {
                        case RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу:
                            res.Add(t);
                            break;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Works inside the caller's context and returns full entities, not view models. Those
        /// entities stay tracked by that context, so the caller can change them and save through
        /// it.
        /// </summary>
        public static List<UserRequest> GetPocoByMessageId(MelviliaDatabaseContext db, SourceFolder sourceFolder, int messageId) 
        {
            List<UserRequest> res = new List<UserRequest>();
            // .Value here is translated to the column in SQL rather than run in memory, so rows
            // with a null document id simply do not match.
            UserRequest[] mass = db.UserRequests.Where(x => x.MelviliaDocumentId.Value == messageId).ToArray();
            foreach (var item in mass)
            {
                // Uses the same _400 boundary as GetByMessageId: kinds below _400 are outgoing,
                // _400 and above are incoming, and any other folder value returns nothing.
                switch (sourceFolder)
                {
                    case SourceFolder.Исходящие:
                        if (item.RequestTYPE < RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу) res.Add(item);
                        break;
                    case SourceFolder.Входящие:
                        if (item.RequestTYPE >= RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу) res.Add(item);
                        break;
                }
            }
            return res;
        }
       
        /// <summary>
        /// A narrower outgoing view: only kinds up to and including _100 are kept. For
        /// SourceFolder.Входящие or any value other than Исходящие the result is always empty.
        /// </summary>
        public static IEnumerable<UserRequest_ViewModel> GetByMessageId2(SourceFolder sourceFolder, int messageId)
        {
            List<UserRequest_ViewModel> res = new List<UserRequest_ViewModel>();
            UserRequest_ViewModel t;
            using (MelviliaDatabaseContext datacontext = new MelviliaDatabaseContext())
            {
                var db = datacontext.UserRequests.Where(e => e.MelviliaDocumentId == messageId).Select(e => new
                {
                    Id = e.Id,
                    MelviliaDocumentId = e.MelviliaDocumentId,
                    RequestTYPE = e.RequestTYPE,
                    MESSAGE_GUID = e.MESSAGE_GUID,
                    PackageId = e.PackageId,
                    MelviliaFileId = e.MelviliaFileId,
                    AttachmentsId = e.AttachmentsId,
                    IsError = e.IsError,
                    ErrorCode = e.ErrorCode,
                    ErrorText = e.ErrorText,
                    UserIdMELVILIA = e.UserIdMELVILIA,
                    RequestDATE = e.RequestDATE,
                    ConfirmId = e.ConfirmId,
                    SenderId = e.SenderId
                }).ToList();
                foreach (var item in db)
                {
                    t = new UserRequest_ViewModel(item.Id, item.MelviliaDocumentId, item.RequestTYPE, item.MESSAGE_GUID, item.PackageId, item.MelviliaFileId, item.AttachmentsId, item.IsError, item.ErrorCode, item.ErrorText, item.UserIdMELVILIA, item.RequestDATE, item.ConfirmId, item.SenderId);
                    switch (sourceFolder)
                    {
                        case SourceFolder.Исходящие:
                            // <= includes _100 itself, so a row of kind _100 is returned while
                            // kinds above it are dropped.
                            if (item.RequestTYPE <= RequestKind._100_отправка_пакета_в_маршрутизатор_на_обработку) res.Add(t);
                            break;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Batch version of GetByMessageId2 for several documents at once. It runs in the caller's
        /// context and filters both the document ids and the kind (up to _100) in SQL.
        /// </summary>
        public static List<UserRequest_ViewModel> SelectByMessagesIds(MelviliaDatabaseContext db, int[] messagesIds)
        {
            List<UserRequest_ViewModel> res = new List<UserRequest_ViewModel>();
            UserRequest_ViewModel t;
            // messagesIds.Contains becomes an SQL IN list over the nullable document id; an empty
            // array matches no rows and gives an empty list.
            var q = db.UserRequests.Where(e => messagesIds.Contains(e.MelviliaDocumentId.Value) && e.RequestTYPE <= RequestKind._100_отправка_пакета_в_маршрутизатор_на_обработку).Select(e => new
            {
                Id = e.Id,
                MelviliaDocumentId = e.MelviliaDocumentId,
                RequestTYPE = e.RequestTYPE,
                MESSAGE_GUID = e.MESSAGE_GUID,
                PackageId = e.PackageId,
                MelviliaFileId = e.MelviliaFileId,
                AttachmentsId = e.AttachmentsId,
                IsError = e.IsError,
                ErrorCode = e.ErrorCode,
                ErrorText = e.ErrorText,
                UserIdMELVILIA = e.UserIdMELVILIA,
                RequestDATE = e.RequestDATE,
                ConfirmId = e.ConfirmId,
                SenderId = e.SenderId
            }).ToList();
            foreach (var item in q)
            {
                // Every projected row becomes a view model with no further filtering, since the
                // kind test was already applied in the query.
                t = new UserRequest_ViewModel(item.Id, item.MelviliaDocumentId, item.RequestTYPE, item.MESSAGE_GUID, item.PackageId, item.MelviliaFileId, item.AttachmentsId, item.IsError, item.ErrorCode, item.ErrorText, item.UserIdMELVILIA, item.RequestDATE, item.ConfirmId, item.SenderId);
                res.Add(t);
            }
            return res;
        }
        /// <summary>
        /// Returns view models for every request with the given package id, regardless of kind or
        /// direction; an unknown id gives an empty list.
        /// </summary>
        public static IEnumerable<UserRequest_ViewModel> GetByPackageId(string packageId)
        {
            List<UserRequest_ViewModel> list = new List<UserRequest_ViewModel>();
            UserRequest_ViewModel item;
            using (MelviliaDatabaseContext datacontext = new MelviliaDatabaseContext())
            {
                
                // Equality with packageId is evaluated by the database, so case sensitivity
                // follows the column collation rather than .NET string rules.
                var db = datacontext.UserRequests.Where(e => e.PackageId == packageId).Select(e=> new {
                    Id = e.Id,
                    MelviliaDocumentId = e.MelviliaDocumentId,
                    RequestTYPE = e.RequestTYPE,
                    MESSAGE_GUID = e.MESSAGE_GUID,
                    PackageId = e.PackageId,
                    MelviliaFileId = e.MelviliaFileId,
                    AttachmentsId = e.AttachmentsId,
                    IsError = e.IsError,
                    ErrorCode = e.ErrorCode,
                    ErrorText = e.ErrorText,
                    UserIdMELVILIA = e.UserIdMELVILIA,
                    RequestDATE = e.RequestDATE,
                    ConfirmId = e.ConfirmId,
                    SenderId = e.SenderId
                }).ToList();
                foreach (var i in db)
                {
                    item = new UserRequest_ViewModel(i.Id, i.MelviliaDocumentId, i.RequestTYPE, i.MESSAGE_GUID, i.PackageId, i.MelviliaFileId, i.AttachmentsId, i.IsError, i.ErrorCode, i.ErrorText, i.UserIdMELVILIA, i.RequestDATE, i.ConfirmId, i.SenderId);
                    list.Add(item);
                }
            }
            return list;
        }
        /// <summary>
        /// Assigns a document id to a package and to everything recorded under it as parent.
        /// </summary>
        public static void UpdateMelviliaDocIdByPackageId(string packageId, int id)
        {
            using (MelviliaDatabaseContext datacontext = new MelviliaDatabaseContext())
            {
                // Rows are loaded tracked so the property change below is detected. A row matches
                // either as the package itself or as its child through ParentId.
                List<UserRequest> list = datacontext.UserRequests.Where(x => x.ParentId == packageId || x.PackageId == packageId).ToList();
                list.ForEach(x => x.MelviliaDocumentId = id);
                // One SaveChanges writes all changed rows together; if nothing matched, no update
                // is sent.
                datacontext.SaveChanges();
            }
        }
        /// <summary>
        /// Returns one request with both bodies loaded, or null when the id is unknown.
        /// </summary>
        public static UserRequest GetByIdIncludeRequestData(int id)
        {            
            using (MelviliaDatabaseContext datacontext = new MelviliaDatabaseContext())
            {
                // AsNoTracking detaches the result, and both Includes load the bodies eagerly.
                // This lets the caller read Request and Response after the context is disposed at
                // the end of the using block.
                var val = datacontext.UserRequests.AsNoTracking().Include("Request").Include("Response").FirstOrDefault(x => x.Id == id);
                return val;
            }
        }
        /// <summary>
        /// Looks rows up by package id when one is given, otherwise by message guid; results are
        /// detached and unordered.
        /// </summary>
        public static List<UserRequest> GetByPackageIdEx(string packageId, string msgId) 
        {            
            List<UserRequest> res = new List<UserRequest>();
            using (MelviliaDatabaseContext datacontext = new MelviliaDatabaseContext())
            {
                // Null and empty package ids both switch the lookup to MESSAGE_GUID.
                if (string.IsNullOrEmpty(packageId)) 
                    res = datacontext.UserRequests.AsNoTracking().Where(x => x.MESSAGE_GUID == msgId).ToList();
                else res = datacontext.UserRequests.AsNoTracking().Where(x => x.PackageId == packageId).ToList();
              
            }
            return res;
        }
       
        


        /// <summary>
        /// Collects the kind-400 and kind-430 rows recorded for one receipt document and package,
        /// ordered by RequestDATE.
        /// </summary>
        public static List<UserRequest> GetByRecieptIdExOut(int receiptId, string receiptPackageId, string msgId)
        {
            List<UserRequest> res = new List<UserRequest>();
            List<UserRequest> br, tr;
            using (MelviliaDatabaseContext datacontext = new MelviliaDatabaseContext())
            {
                
                // The first query already takes both kinds, sorted by request date.
                br = datacontext.UserRequests.AsNoTracking().Where(x => x.MelviliaDocumentId == receiptId && x.PackageId == receiptPackageId && 
                (x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу 
                || x.RequestTYPE == RequestKind._430_подтверждение_получения_одного_пакета)).OrderBy(x=>x.RequestDATE).ToList();
                // This query returns only kind-430 rows, which are a subset of the first list, so
                // every row here is a duplicate of one already added.
                tr = datacontext.UserRequests.AsNoTracking().Where(x => x.MelviliaDocumentId == receiptId && x.PackageId == receiptPackageId && 
                x.RequestTYPE == RequestKind._430_подтверждение_получения_одного_пакета).OrderBy(x=>x.RequestDATE).ToList();
                res.AddRange(br);
                res.AddRange(tr);
            }
            // Grouping by Id keeps the first occurrence of each row. Entries from the first,
            // date-ordered list win, so the result keeps that order, and the later copies from the
            // second list are dropped.
            var dist = res.GroupBy(x => x.Id).Select(x => x.First()).ToList();
            return dist;
        }
        /// <summary>
        /// Returns receipt-related rows: the receipt's own kind-200 and kind-220 requests, plus the
        /// kind-400 and kind-430 requests recorded under its package.
        /// </summary>
        public static List<UserRequest> GetByRecieptIdExIn(int receiptId, string receiptPackageId, string msgId)
        {
            List<UserRequest> res = new List<UserRequest>();
            using (MelviliaDatabaseContext datacontext = new MelviliaDatabaseContext())
            {
                // Without a package id the rows are found through the message guid only; receiptId
                // is not used in that branch and the result is unordered.
                if (string.IsNullOrEmpty(receiptPackageId))
                {
                    res = datacontext.UserRequests.AsNoTracking().Where(x => x.MESSAGE_GUID == msgId && (x.RequestTYPE == RequestKind._200_создание_пакета_с_квитанцией || x.RequestTYPE == RequestKind._220_отправка_квитанции_на_обработку_в_маршрутизатор)).ToList();
                }
                else {
                    // Two alternatives joined by OR. The first takes rows tied to the receipt
                    // document with kinds 200 or 220. The second takes child rows of the receipt
                    // package, through ParentId, with kinds 400 or 430. The combined set is
                    // ordered by RequestDATE.
                    res = datacontext.UserRequests.AsNoTracking().Where(x => (x.MelviliaDocumentId == receiptId && (x.RequestTYPE == RequestKind._200_создание_пакета_с_квитанцией || x.RequestTYPE == RequestKind._220_отправка_квитанции_на_обработку_в_маршрутизатор))
                    || (x.ParentId == receiptPackageId && (x.RequestTYPE == RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу || x.RequestTYPE == RequestKind._430_подтверждение_получения_одного_пакета)))
                    .OrderBy(x => x.RequestDATE).ToList();
                }
                
            }
            return res;
        }
        /// <summary>
        /// Convenience overload that opens its own context, delegates to the overload below and
        /// disposes the context once the string has been read.
        /// </summary>
        public static string GetRequestDataByOutReceiptId(int recieptId, RequestKind requestKind)
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                return GetRequestDataByOutReceiptId(db, recieptId, requestKind);
            }
        }
        /// <summary>
        /// Runs inside the caller's context and returns the request body of a row for the document
        /// with the given kind.
        /// </summary>
        public static string GetRequestDataByOutReceiptId(MelviliaDatabaseContext db, int recieptId, RequestKind requestKind)
        {
            // FirstOrDefault has no OrderBy here, so when several rows match, which one is
            // returned is left to the database.
            var request = db.UserRequests.Include("Request").FirstOrDefault(x => x.MelviliaDocumentId.Value == recieptId && x.RequestTYPE == requestKind);
            // Null is returned both when no row matches and when the row has no linked Request.
            return request != null ? request.Request?.Data : null;
        }
        /// <summary>
        /// Records one page of a package-list reply as a kind-300 request. The full reply text goes
        /// into a response body, and each parsed element is linked to the new request. contents
        /// must not be null, because its Count is read.
        /// </summary>
        public static void Add_GetPackageResponse(string fullResponse, List<UserRequestElement> contents, DateTime? dateExec, bool hasNext, bool onlyNew, int page, HttpStatusCode responseCode)
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                // MultiPartReply is set because this body holds one page of a reply that may
                // continue, as signalled by hasNext and page.
                UserRequestData response = new UserRequestData();
                response.Data = fullResponse;
                response.MultiPartReply = true;
                response.RequestDataType = RequestDataTypeKind.Ответ;
                db.UserRequestsData.Add(response);
                // The status code is stored as its number in text. For example, HttpStatusCode.OK
                // becomes "200". RequestDATE and ReplyDATE are both set to the save time.
                UserRequest request = new UserRequest()
                {
                    ACK_MESSAGE_GUID = null,
                    AttachmentsId = null,
                    ConfirmId = null,
                    CountConfirmElements = null,
                    CountElements = contents.Count,
                    DateExec = dateExec,
                    ErrorCode = $"{(int)responseCode}",
                    ErrorText = null,
                    HasNext = hasNext,
                    Host = Environment.MachineName,
                    MESSAGE_GUID = null,
                    MultiPartRequestID = null,
                    OnlyNew = onlyNew,
                    MelviliaFileId = null,
                    MelviliaDocumentId = null,
                    PackageId = null,
                    Page = page,
                    ParentId = null,
                    ReplyDATE = DateTime.Now,
                    Request = null,
                    RequestDATE = DateTime.Now,
                    RequestTYPE = RequestKind._300_запрос_списка_пакетов,
                    Response = response,
                    Size = null,
                    UserIdMELVILIA = SharedSettings.Current.UserId,
                };
                db.UserRequests.Add(request);              
                foreach (var be in contents)
                {
                    // Setting the navigation property lets Entity Framework fill each element's
                    // foreign key when the request is inserted; no id has to be known beforehand.
                    be.UserRequest = request;
                    db.UserRequestsElements.Add(be);
                }
                db.UserRequests.Add(request);
                // A single SaveChanges inserts the response body, the request and all elements
                // together, so a failure leaves none of them stored.
                db.SaveChanges();


            }
        }      
        /// <summary>
        /// Logs one attachment download as a kind-410 request with its request and response bodies.
        /// serviceId returns the saved row's ServiceId.
        /// </summary>
        public static void Insert_In_DownloadFile(string packageId, string requestUrl, string requestJson, string responseUrl, string responseJson, HttpStatusCode responseCode, string attachmentId, string attachmentName,out Guid serviceId)
        {
            // An out parameter must be assigned on every path, so it starts as Guid.Empty and is
            // replaced only after a successful save.
            serviceId = Guid.Empty;
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                // The request and response bodies are created unsaved and reach the database only
                // through the Request and Response properties of the UserRequest below.
                UserRequestData request = new UserRequestData()
                {
                    Data = requestJson,
                    MultiPartReply = false,
                    RequestDataType = RequestDataTypeKind.Запрос,
                    Url = requestUrl
                };
                UserRequestData response = new UserRequestData()
                {
                    Data = responseJson,
                    MultiPartReply = false,
                    RequestDataType = RequestDataTypeKind.Ответ,
                    Url = responseUrl
                };
                // IsError is chosen by the IsSuccess extension on the HTTP status code, not by
                // inspecting the response text.
                UserRequest ur = new UserRequest()
                {
                    RequestTYPE = RequestKind._410_Получение_Вложения,
                    MESSAGE_GUID = null,
                    ACK_MESSAGE_GUID = null,
                    PackageId = packageId,
                    AttachmentsId = attachmentId,
                    ParentId = null,
                    ConfirmId = null,
                    Page = null,
                    Size = null,
                    OnlyNew = null,
                    DateExec = null,
                    HasNext = null,
                    CountElements = null,
                    CountConfirmElements = null,
                    RequestDATE = DateTime.Now,
                    ReplyDATE = DateTime.Now,
                    ErrorCode = $"{(int)responseCode}",
                    ErrorText = null,
                    UserIdMELVILIA = SharedSettings.Current.UserId,
                    Host = Environment.MachineName,
                    MultiPartRequestID = null,
                    MelviliaFileId = null,
                    MelviliaDocumentId = null,
                    Request = request,
                    Response = response,
                    IsError = responseCode.IsSuccess() ? RequestStatus.Положительный_ответ : RequestStatus.Отрицательный_ответ,
                    Elements = null
                };
                // Adding the root entity is enough; its two referenced bodies are inserted with it
                // in the same SaveChanges.
                db.UserRequests.Add(ur);
                db.SaveChanges();
                // ServiceId is read only after SaveChanges, once the row has been stored.
                serviceId = ur.ServiceId;
            }
        }
        /// <summary>
        /// Logs a confirmation of receipt of one package as a kind-430 request, tied to an optional
        /// document id, a sender and a message guid.
        /// </summary>
        public static void Insert_In_ConfirmPackage(string packageId, string requestUrl, string requestJson, string responseUrl, string responseJson, HttpStatusCode responseCode, string confirmId, string parentId, int? docId, string senderId, string msgId)
        {
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                UserRequestData request = new UserRequestData()
                {
                    Data = requestJson,
                    MultiPartReply = false,
                    RequestDataType = RequestDataTypeKind.Запрос,
                    Url = requestUrl
                };
                UserRequestData response = new UserRequestData()
                {
                    Data = responseJson,
                    MultiPartReply = false,
                    RequestDataType = RequestDataTypeKind.Ответ,
                    Url = responseUrl
                };
                // Finds the message guid of the confirmed package: the first stored row whose
                // PackageId equals confirmId and has a non-empty MESSAGE_GUID, or null if there is
                // none. The query runs before the new row is saved, so the new row is never its
                // own match.
                string ackGuid = db.UserRequests.Where(x => x.PackageId == confirmId && !string.IsNullOrEmpty(x.MESSAGE_GUID)).FirstOrDefault()?.MESSAGE_GUID;
                UserRequest ur = new UserRequest()
                {
                    RequestTYPE = RequestKind._430_подтверждение_получения_одного_пакета,
                    MESSAGE_GUID = msgId,
                    ACK_MESSAGE_GUID = ackGuid,
                    PackageId = packageId,
                    AttachmentsId = null,
                    ParentId = parentId,
                    ConfirmId = confirmId,
                    Page = null,
                    Size = null,
                    OnlyNew = null,
                    DateExec = null,
                    HasNext = null,
                    CountElements = null,
                    CountConfirmElements = null,
                    RequestDATE = DateTime.Now,
                    ReplyDATE = DateTime.Now,
                    ErrorCode = $"{(int)responseCode}",
                    ErrorText = null,
                    UserIdMELVILIA = SharedSettings.Current.UserId,
                    Host = Environment.MachineName,
                    MultiPartRequestID = null,
                    MelviliaFileId = null,
                    MelviliaDocumentId = docId,
                    Request = request,
                    Response = response,
                    IsError = responseCode.IsSuccess() ? RequestStatus.Положительный_ответ : RequestStatus.Отрицательный_ответ,
                    Elements = null,
                    SenderId = senderId
                };
                db.UserRequests.Add(ur);
                db.SaveChanges();
            }
        }
        /// <summary>
        /// Logs the download of one package as a kind-400 request and returns the saved row's
        /// ServiceId, or Guid.Empty if the save does not complete.
        /// </summary>
        public static Guid Insert_In_Package(string packageId, string requestUrl, string requestJson, string responseUrl, string responseJson, HttpStatusCode responseCode, string confirmId, string parentId, string senderId)
        {
            Guid res = Guid.Empty;
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                UserRequestData request = new UserRequestData()
                {
                    Data = requestJson,
                    MultiPartReply = false,
                    RequestDataType = RequestDataTypeKind.Запрос,
                    Url = requestUrl
                };
                UserRequestData response = new UserRequestData()
                {
                    Data = responseJson,
                    MultiPartReply = false,
                    RequestDataType = RequestDataTypeKind.Ответ,
                    Url = responseUrl
                };
                // No document id is set here; a later UpdateMelviliaDocIdByPackageId call can
                // assign one to this row through its PackageId or ParentId.
                UserRequest ur = new UserRequest()
                {
                    RequestTYPE = RequestKind._400_запрос_списка_пакетов_с_ответом_по_одному_элементу,
                    MESSAGE_GUID = null,
                    ACK_MESSAGE_GUID = null,
                    PackageId = packageId,
                    AttachmentsId = null,
                    ParentId = parentId,
                    ConfirmId = confirmId,
                    Page = null,
                    Size = null,
                    OnlyNew = null,
                    DateExec = null,
                    HasNext = null,
                    CountElements = null,
                    CountConfirmElements = null,
                    RequestDATE = DateTime.Now,
                    ReplyDATE = DateTime.Now,
                    ErrorCode = $"{(int)responseCode}",
                    ErrorText = null,
                    UserIdMELVILIA = SharedSettings.Current.UserId,
                    Host = Environment.MachineName,
                    MultiPartRequestID = null,
                    MelviliaFileId = null,
                    MelviliaDocumentId = null,
                    Request = request,
                    Response = response,
                    IsError = responseCode.IsSuccess() ? RequestStatus.Положительный_ответ : RequestStatus.Отрицательный_ответ,
                    Elements = null,
                    SenderId = senderId
                };
                db.UserRequests.Add(ur);
                db.SaveChanges();
                // Read after SaveChanges so the value returned is the one stored with the row.
                res = ur.ServiceId;
            }
            return res;
        }     
        /// <summary>
        /// General acknowledgement logger: the caller supplies the request kind through rtk and a
        /// document id that is always present, unlike the nullable docId of
        /// Insert_In_ConfirmPackage.
        /// </summary>
        public static Guid Insert_Ack(int melviliaDocId, string packageId, string requestUrl, string requestJson, string responseUrl, string responseJson, HttpStatusCode responseCode, string confirmId, RequestKind rtk, string parentId, string msgId, string senderId)
        {
            Guid res = Guid.Empty;
            using (MelviliaDatabaseContext db = new MelviliaDatabaseContext())
            {
                UserRequestData request = new UserRequestData()
                {
                    Data = requestJson,
                    MultiPartReply = false,
                    RequestDataType = RequestDataTypeKind.Запрос,
                    Url = requestUrl
                };
                UserRequestData response = new UserRequestData()
                {
                    Data = responseJson,
                    MultiPartReply = false,
                    RequestDataType = RequestDataTypeKind.Ответ,
                    Url = responseUrl
                };
                // Same lookup as in Insert_In_ConfirmPackage: the first stored non-empty
                // MESSAGE_GUID of the package named by confirmId becomes ACK_MESSAGE_GUID, and it
                // is null when none exists.
                string ackGuid = db.UserRequests.Where(x => x.PackageId == confirmId && !string.IsNullOrEmpty(x.MESSAGE_GUID)).FirstOrDefault()?.MESSAGE_GUID;
                // Field for field this matches the confirmation row, except that the kind comes
                // from rtk and the document id is always set.
                UserRequest ur = new UserRequest()
                {
                    RequestTYPE = rtk,
                    MESSAGE_GUID = msgId,
                    ACK_MESSAGE_GUID = ackGuid,
                    PackageId = packageId,
                    AttachmentsId = null,
                    ParentId = parentId,
                    ConfirmId = confirmId,
                    Page = null,
                    Size = null,
                    OnlyNew = null,
                    DateExec = null,
                    HasNext = null,
                    CountElements = null,
                    CountConfirmElements = null,
                    RequestDATE = DateTime.Now,
                    ReplyDATE = DateTime.Now,
                    ErrorCode = $"{(int)responseCode}",
                    ErrorText = null,
                    UserIdMELVILIA = SharedSettings.Current.UserId,
                    Host = Environment.MachineName,
                    MultiPartRequestID = null,
                    MelviliaFileId = null,
                    MelviliaDocumentId = melviliaDocId,
                    Request = request,
                    Response = response,
                    IsError = responseCode.IsSuccess() ? RequestStatus.Положительный_ответ : RequestStatus.Отрицательный_ответ,
                    Elements = null,
                    SenderId = senderId
                };
                db.UserRequests.Add(ur);
                db.SaveChanges();
                // ServiceId of the stored acknowledgement row is returned so the caller can refer
                // to it later.
                res = ur.ServiceId;
            }
            return res;
        }

    }
}
