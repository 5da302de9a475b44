using System;
using System.Linq;
using Newtonsoft.Json;
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using Xunit;

namespace SELLEVEX.Tests.FormatSmdo
{
    /// <summary>
    /// Страница входящих пакетов маршрутизатора: документ и доп. материалы. Поля from/to/attachments не заданы:
    /// их модели (Abonent30, Attachment30) наследуют модель представления 015 с полем WPF и под Mono не загружаются
    /// </summary>
    public class IncomingPackageTests
    {
        private const string Page = @"{'number':0,'size':2,'numberOfElements':2,'hasNext':true,'content':[
{'id':'p1','headerId':'SMDO~1.0.0','Ack':false,'parentId':null,'confirmId':'c1','dateIn':'2024-05-03T08:00:00Z','dateSent':'2024-05-03T07:59:00Z',
 'body':{'envelop':{'dtstamp':'2024-05-03T07:59:00Z','type':'SDIP-2.1.1','msg_id':'m1','subject':'Исх. № 7 от 02.05.2024',
  'header':{'msg_type':1,'msg_acknow':2,'sender':{'id':'ORG-0002','name':'Министерство'},'receiver':[{'id':'ORG-SELF','name':'Мы'}]},
  'body':{'document':{'idnumber':'777','type':0,'kind':'Письмо','pages':2,'title':'О тесте','regNumber':{'value':'7','regdate':'2024-05-02'},
   'docParent':null,'docTransfer':[{'name':'Письмо.pdf','type':'.pdf','ordernum':1,'data':{'value':null,'referenceid':'attach1'},
    'signature':[{'value':'AQID','signer':'Ivanov','signtime':'2024-05-02T09:10:00Z'}]}]}}}}},
{'id':'p2','headerId':'SMDO~1.0.0','Ack':false,'confirmId':'c2','dateSent':'2024-05-04T07:00:00Z',
 'body':{'envelop':{'type':'SDIP-2.1.1','msg_id':'m2','subject':'Дополнительные материалы к № 7 от 02.05.2024',
  'header':{'msg_type':2,'msg_acknow':2,'sender':{'id':'AP-0001'},'receiver':[{'id':'ORG-SELF'}]},
  'body':{'addDocuments':{'folder':[{'contents':'Справка','add_type':1,'note':{'value':'к письму'},
   'docTransfer':[{'name':'Справка.pdf','type':'.pdf','ordernum':1,'data':{'referenceid':'attach1'},'signature':[]}],
   'referred':{'idnumber':'777','retype':'1','regNumber':{'value':'7','regdate':'2024-05-02'}}}]}}}}}]}";

        [Fact]
        public void Page_DocumentAndAddDocuments_Parsed()
        {
            var page = JsonConvert.DeserializeObject<IncomePackagesContainer>(Page);

            Assert.True(page.HasNext);
            Assert.Equal(2, page.NumberOfElements);

            var doc = page.Packages[0];
            Assert.False(doc.IsAck);
            Assert.Equal("c1", doc.ConfirmId);
            Assert.Equal(new DateTime(2024, 5, 3, 7, 59, 0, DateTimeKind.Utc), doc.DateSentTs.ToUniversalTime());
            Assert.Equal(MessageType.Document, (MessageType)doc.Body.Envelop.Header.Msg_Type);
            Assert.Equal(MsgAckNowKind.Необходимо, doc.Body.Envelop.Header.Msg_AckNow);
            Assert.Equal("ORG-SELF", doc.Body.Envelop.Header.Receiver.Single().Id);
            Assert.False(doc.Body.IsOAIS());
            var document = doc.Body.Envelop.Body.Document;
            Assert.Equal(DocumentZoneType.Исходящий, document.Type);
            Assert.Equal(new DateTime(2024, 5, 2), document.RegNumber.RegDateTs);
            var transfer = document.DocTransfer.Single();
            Assert.Equal("attach1", transfer.Data.referenceid);
            Assert.Equal(new byte[] { 1, 2, 3 }, transfer.Signatures.Single().Value);

            var add = page.Packages[1];
            Assert.Equal(MessageType.AddDocuments, (MessageType)add.Body.Envelop.Header.Msg_Type);
            Assert.True(add.Body.IsOAIS());
            var folder = add.Body.Envelop.Body.AddDocuments.Folder.Single();
            Assert.Equal(AddTypeKind._1_ИнформационноСправочныйХарактер, folder.Add_Type);
            Assert.Equal("к письму", folder.Note.Value);
            Assert.Equal("777", folder.Referred.IdNumber);
            Assert.Equal("7", folder.Referred.RegNumber.Value);
            Assert.Equal("Справка.pdf", folder.DocTransfer.Single().Name);
        }
    }
}
