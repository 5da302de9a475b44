/*
 * Fetches a card and its related records with a single getDocRc GraphQL query and maps the
 * response into the same EdRcOut model that the EApi-based GetEdRcOut builds. Unlike that method,
 * there are no part-level guards here, so any mapping error propagates to the caller. Rubrics come
 * from a separate GetRubricsAsync request. The method returns null only when getDocRc itself comes
 * back null.
 */
#pragma warning disable CS0168, CS0169, CS0219, CS0067, CS0414, CS1587

using System;
using System.Net.Security;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<EdRcOut> GetEdRcOutAsync(int rcIsn)
        {


            // rcIsn is an int, so inserting it into the query text cannot add any other query
            // syntax.
            string QueryText = @"{getDocRc(isnDoc:" + rcIsn.ToString() + @"){isnDoc kindDoc
    cardReg {isnNode,classifName}
    freeNum
    docDate
    annotat
    note
    consists
    specimen
    securityCl{securlevel,grifName,note}
    refCorresps
    {
        isnRefCorresp
        correspSign
        organizCl{isnNode,classifName}
    }
    docgroupCl
    {
        isnNode
        due
        arDocgroups{arDescript{owner,uiName,apiName,gqlApiName,arType}}
    }
    docSigns
    {
        isnDocSign
        person{isnNode,surname}
    }
    refSends
    {
        isnRefSend
        sendDate
        organizCl{isnNode, classifName}
        citizen{isnCitizen, citizenSurname}
        department{ isnNode, classifName}
    }
    refLinks
    {
        isnRefLink
        isnLinkedDoc
        linkCl{isnLclassif}
        kindDoc
    }
    refFiles
    {
        isnRefFile
        name
        description
        insDate
        refFileEds
        {
            isnRefFileEds
            certificateOwner
            signKindCl
            {
                isnLclassif
                classifName
                signText
            }
            signingDate
        }
    }
}
}";

            dynamic responseRc = await ExecuteDynamicAsync(QueryText);

            dynamic sourceRc = responseRc.data.getDocRc;

            if (sourceRc == null) return null;

            // The model uses the requested rcIsn as its id, not the isnDoc value from the
            // response.
            var isnDoc = rcIsn;
            // kindDoc is converted as a number and cast to RcType, the same way as _ObjectKind in
            // the EApi path.
            RcType kindDoc = (RcType)Convert.ToInt32(sourceRc.kindDoc);
            EdRcOut RCOut = new EdRcOut(isnDoc, kindDoc);
            RCOut.CardReg = new EdCardIndex();
            RCOut.CardReg.FillForGraf(sourceRc.cardReg);

            RCOut.RegNum = (string) sourceRc.freeNum;
            RCOut.DocDate = Convert.ToDateTime(sourceRc.docDate);
            RCOut.Contents = (string)sourceRc.annotat;
            RCOut.Note = (string)sourceRc.note;
            RCOut.Consist = (string)sourceRc.consists;
            RCOut.Specimen = (string)sourceRc.specimen;
            // securityCl is read without a null check, so a response without it makes the method
            // throw here.
            RCOut.Security = new EdSecurity(Convert.ToInt32(sourceRc.securityCl.securlevel));
            RCOut.Security.Name = (string)sourceRc.securityCl.grifName;
            RCOut.Security.Note = (string)sourceRc.securityCl.note;

            // As in the EApi path, correspondents are read only for cards that are not outgoing.
            if (kindDoc !=  RcType.Исходящий &&  sourceRc.refCorresps != null)
            {
                foreach (var data in sourceRc.refCorresps)
                {
                    var corresp = new EdCorresp(Convert.ToInt32(data.isnRefCorresp)) { Sign = (string)data.correspSign };
                    if (data.organizCl != null) corresp.Organiz = new EdOrganiz(Convert.ToInt32(data.organizCl.isnNode)) { Name = (string)data.organizCl.classifName };
                    RCOut._Corresps.Add(corresp);
                }
            }
            // docgroupCl is read without a null check, both here and again for the additional
            // properties further down.
            RCOut.DocGroupDCode = (string)sourceRc.docgroupCl.due;
            // Rubrics take a second request. Its failure propagates, and its result replaces the
            // _Rubrics list completely.
            var Rubrics = await GetRubricsAsync(rcIsn);
            RCOut._Rubrics = Rubrics.ToList();

            if (sourceRc.refFiles != null)
            {
                foreach (var file in sourceRc.refFiles)
                {
                    var f = new EdFile(Convert.ToInt32(file.isnRefFile), rcIsn);
                    f.Name = (string)file.name;
                    f.Descript = (string)file.description;
                    f.Date_CR = Convert.ToDateTime(file.insDate);

                    if (file.refFileEds != null)
                    {
                        foreach (var refEds in file.refFileEds)
                        {
                            // Each signature gets the card id and the file id, matching the EApi
                            // mapping and the arguments UnloadEds expects.
                            var edsRef = new EdEds(Convert.ToInt32(refEds.isnRefFileEds), rcIsn, f.Isn);
                            edsRef.Certificate_Owner = (string)refEds.certificateOwner;
                            if (refEds.signKindCl!=null)
                            {
                                edsRef.SignKind = new SignKind_CL(refEds.signKindCl.isnLclassif, refEds.signKindCl.classifName) { SignText = (string)refEds.signKindCl.signText };
                            }


                            if (refEds.signingDate != null)
                            {
                                 DateTime dat0;

                                // The signing date is parsed from its string form. If that fails,
                                // SignDate keeps EdEds's default value.
                                if (DateTime.TryParse((string)refEds.signingDate, out dat0)) edsRef.SignDate = dat0;
                            }

                            f._EDSes.Add(edsRef);        
                        }
                    }
                    RCOut._Files.Add(f);
                }
			}

            // Signers are read only for outgoing cards. A signer without a person is still added,
            // with Who_sign left unset.
            if (sourceRc.docSigns != null && kindDoc == RcType.Исходящий)
            {
                foreach (var docSign in sourceRc.docSigns)
                {
                    var sign = new EdSign(Convert.ToInt32(docSign.isnDocSign));
                    if (docSign.person!=null) sign.Who_sign = new EdDepartment(Convert.ToInt32(docSign.person.isnNode)) { Surname=(string)docSign.person.surname };


                    RCOut._PersonSigns.Add(sign);
                }
			}

			if (sourceRc.refSends != null)
			{
				foreach (var send in sourceRc.refSends)
				{
					EdAddresse addr=new EdAddresse();

					// FillByGraf receives the whole refSends entry, which holds the organization,
					// citizen and department parts requested in the query.
					addr.FillByGraf(send);
					RCOut.Addresses.Add(addr);
				}
			}

			if (sourceRc.refLinks != null)
            {
                foreach (var link in sourceRc.refLinks)
                {
                    // An entry whose isnLinkedDoc converts to an empty string is skipped. The
                    // first id passed to EdLinkCard is the link record's own isnRefLink.
                    var linkedDoc = Convert.ToString(link.isnLinkedDoc);
                    if (!string.IsNullOrEmpty(linkedDoc))
                    {
                        var l = new EdLinkCard(Convert.ToInt32(link.isnRefLink), Convert.ToInt32(link.isnLinkedDoc));
                        if(link.linkCl!=null)
                            l.TypeLink = new EdLink(Convert.ToInt32(link.linkCl.isnLclassif));
                        l.RcKind = (string)link.kindDoc;
                        RCOut._LinkRefs.Add(l);
                    }
                };
            }


            // Additional properties are built from the document group's property descriptions, so
            // they carry name and type but no value. Only descriptions with a non-empty gqlApiName
            // are added.
            if (sourceRc.docgroupCl.arDocgroups!=null)
            {
                foreach (var item in sourceRc.docgroupCl.arDocgroups)
                {
                    var des_ = item.arDescript;

                    EdAddProp addProp = new EdAddProp();

                                        addProp.Owner = (string)des_.owner;
                                        addProp.UIName = (string)des_.uiName;
                    string gqlApiName = (string)des_.gqlApiName;

                    if(!string.IsNullOrEmpty(gqlApiName))
                    {
                        // The stored API name is gqlApiName passed through ToCamelCase with '_' as
                        // the separator.
                        addProp.APIName = gqlApiName.ToCamelCase('_');

                        // An arType other than the four listed leaves Type_ at EdAddProp's
                        // default, but the property is still added to the list.
                        switch ((string)des_.arType)
                        {
                            case "decimal":
                                addProp.Type_ = AddPropsType.Dec;
                                break;

                            case "text":
                                addProp.Type_ = AddPropsType.Text;
                                break;

                            case "flag":
                                addProp.Type_ = AddPropsType.Bool;
                                break;

                            case "date":
                                addProp.Type_ = AddPropsType.Date;
                                break;
                            default:
                                break;
                        }

                        RCOut._AddProps.Add(addProp);
                    }
                }
            }

            return RCOut;
        }
    }
}
