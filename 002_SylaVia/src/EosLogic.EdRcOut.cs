/*
 * Builds an EdRcOut model of one document card from the EApi COM object that GetRc returns. It
 * first copies the card header, then fills each related part in turn: security, correspondents,
 * document group, signers, addresses, links, rubrics, files with their signatures, and additional
 * properties. Most parts have their own try/catch, which logs through ExternalLogger and moves on,
 * so a failing part leaves only that part of the model empty. An exception that no part-level
 * guard catches reaches the outer catch, and then the whole method returns null. Correspondents
 * are read only for cards that are not outgoing, and signers only for outgoing cards.
 */
using System;
using EApi;

namespace SylaVia
{
    public static partial class EosLogic
    {
        /// <summary>
        /// Returns null in two cases: GetRc finds no card, or an exception gets past the part-level
        /// guards. In the second case the message is logged under the tag "GetEdRcOut".
        /// </summary>
        public static EdRcOut GetEdRcOut(int isn)
        {
            // rc is dynamic, so every member access below is resolved at run time, and a failing
            // access throws at that point rather than at compile time.
            dynamic rc = GetRc(isn);
            if (rc == null) return null;
            try
            {
                RcType DocType;
                // _ObjectKind goes through Convert.ToInt32 and is then cast to RcType. A number
                // that matches no enum member still casts without error and simply counts as not
                // outgoing in the checks below.
                DocType = (RcType)(Convert.ToInt32(rc._ObjectKind));
                EdRcOut m = new EdRcOut(Convert.ToInt32(rc.Isn), DocType);
                m.CardReg = new EdCardIndex();
                // The header fields from CardReg to Specimen have no guard of their own, so any
                // failure here ends in the outer catch and makes the method return null.
                m.CardReg.FillForEapi(rc.CardReg);
                m.RegNum = Convert.ToString(rc.RegNum);
                m.DocDate = Convert.ToDateTime(rc.DocDate);
                m.Contents = Convert.ToString(rc.Contents);
                m.Note = Convert.ToString(rc.Note);
                m.Consist = Convert.ToString(rc.Consist);
                m.Specimen = Convert.ToString(rc.Specimen);
                try
                {
                    // The `as` cast gives null when Security is not an EApi.Security, and
                    // m.Security then stays unset.
                    EApi.Security sq = rc.Security as EApi.Security;
                    if (sq != null)
                    {
                        m.Security = new EdSecurity(Convert.ToInt32(sq.Isn));
                        m.Security.Name = Convert.ToString(sq.Name);
                        m.Security.Note = Convert.ToString(sq.Note);
                    }
                }
                catch (Exception ex)
                {
                    ExternalLogger.Write("Security: " + ex.Message, "GetEdRcOut");
                }
                try
                {
                    // Only cards that are not outgoing get correspondents. Outgoing cards get
                    // their signers further down instead.
                    if (DocType != RcType.Исходящий)
                    {
                        EApi.CorrespCollection cl = rc.Corresp as EApi.CorrespCollection;
                        if (cl != null)
                            foreach (EApi.Correspondent c in cl)
                            {
                                // Each correspondent has its own try, so one bad entry is logged
                                // and skipped while the others are still added. The outer try
                                // catches failures while reading the collection itself.
                                try
                                {
                                    EdCorresp item = new EdCorresp(Convert.ToInt32(c.Isn));
                                    item.Sign = Convert.ToString(c.Sign);
                                    EApi.Organiz og = c.Organiz as EApi.Organiz;
                                    if (og != null) 
                                    {
                                        item.Organiz = new EdOrganiz(Convert.ToInt32(og.Isn));
                                        item.Organiz.Name = Convert.ToString(og.Name);
                                    }
                                    m._Corresps.Add(item);
                                }
                                catch (Exception ex2)
                                {
                                    ExternalLogger.Write("Corresp: " + ex2.Message, "GetEdRcOut");
                                }
                            }
                    }
                }
                catch (Exception ex)
                {
                    ExternalLogger.Write("Corresp: " + ex.Message, "GetEdRcOut");
                }
                // The DocGroup cast sits outside any guard. Only reading DCode is protected, so a
                // failure in the cast goes to the outer catch.
                EApi.DocGroup dg = rc.DocGroup as EApi.DocGroup;
                if (dg != null)
                {
                    try
                    {
                        m.DocGroupDCode = Convert.ToString(dg.DCode);
                    }
                    catch (Exception ex)
                    {
                        ExternalLogger.Write("DocGroup: " + ex.Message, "GetEdRcOut");
                    }
                }
                if (DocType == RcType.Исходящий)
                {
                    try
                    {
                        // This is an explicit cast, not `as`, so a card that is not an EApi.RcOut
                        // throws here. The catch below logs that under "PersonSigns:" and leaves
                        // the signer list empty.
                        EApi.RcOut rco;  rco = (EApi.RcOut)rc;
                        foreach (EApi.Signs sig in rco.Personsigns)
                        {
                            EdSign item = new EdSign(Convert.ToInt32(sig.Isn));
                            // A signer whose Who_sign is not a Department keeps Who_sign unset but
                            // is still added to the list.
                            EApi.Department dep = sig.Who_sign as EApi.Department;
                            if (dep != null) 
                            {
                                item.Who_sign = new EdDepartment(Convert.ToInt32(dep.Isn));
                                item.Who_sign.Surname = Convert.ToString(dep.Surname);
                            }
                            m._PersonSigns.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExternalLogger.Write("PersonSigns: " + ex.Message, "GetEdRcOut");
                    }
                }
                // Each address is filled inside its own try, so a failing FillByEapi skips just
                // that address. Enumerating the collection itself is not guarded.
                EApi.AddressesCollection ac = rc.Addr as EApi.AddressesCollection;
                if (ac != null)
                {
                    foreach (EApi.Addr a in ac)
                    {
                        try
                        {
                            EdAddresse item = new EdAddresse();
                            item.FillByEapi(a);
                            m.Addresses.Add(item);
                        }
                        catch (Exception ex)
                        {
                            ExternalLogger.Write("Addresses: " + ex.Message, "GetEdRcOut");
                        }
                    }
                }
                EApi.LinksCollection lcl = rc.LinkRef as EApi.LinksCollection;
                if (lcl != null)
                {
                    foreach (EApi.LinkRef lr in lcl)
                    {
                        try
                        {
                            // The link model takes this card's Isn and the Isn of the linked card.
                            // Any failure while building one entry is logged under the "Corresp:"
                            // prefix and skips only that link.
                            EdLinkCard item = new EdLinkCard(Convert.ToInt32(rc.Isn), Convert.ToInt32(lr.RcLink.Isn));
                            EApi.Link link = lr.TypeLink as EApi.Link;
                            if (link != null)
                                item.TypeLink = new EdLink(Convert.ToInt32(link.Isn));
                            item.RcKind = Convert.ToString(lr.RcKind);
                            m._LinkRefs.Add(item);
                        }
                        catch (Exception ex)
                        {
                            ExternalLogger.Write("Corresp: " + ex.Message, "GetEdRcOut");
                        }
                    }
                }
                // Rubrics are filled outside any part-level guard, so an exception escaping
                // FillRubrics reaches the outer catch and the whole method returns null.
                FillRubrics(ref m, rc);
                try
                {
                    // One try covers all files. If any file or signature throws, the loop stops
                    // there: files already added stay in the model and the rest are dropped.
                    foreach (EApi.Files files in rc.Files)
                    {
                        EdFile item = new EdFile(Convert.ToInt32(files.Isn), Convert.ToInt32(m.Isn));
                        item.Name = Convert.ToString(files.Name);
                        item.Descript = Convert.ToString(files.Descript);
                        item.Date_CR = Convert.ToDateTime(files.Date_CR);
                        foreach (EApi.FileEDS feds in files.EDS)
                        {
                            // Each signature model carries both the card Isn and the file Isn, so
                            // it can be located later, for example by UnloadEds.
                            EdEds sign = new EdEds(Convert.ToInt32(feds.Isn), Convert.ToInt32(m.Isn), Convert.ToInt32(files.Isn));
                            sign.Certificate_Owner = Convert.ToString(feds.Certificate_Owner);
                            if (feds.SignKind != null)
                            {
                                EApi.SignKind sk = feds.SignKind;
                                SignKind_CL kind = new SignKind_CL(sk.Isn, sk.Name);
                                kind.SignText = Convert.ToString(sk.SignText);
                                sign.SignKind = kind;
                            }
                            DateTime dt;
                            // SignDate is set only when the string form of feds.SignDate parses as
                            // a date. Otherwise SignDate keeps EdEds's default value.
                            if (DateTime.TryParse(Convert.ToString(feds.SignDate), out dt))
                                sign.SignDate = dt;

                            item._EDSes.Add(sign);
                        }
                        m._Files.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    ExternalLogger.Write("Files: " + ex.Message, "GetEdRcOut");
                }
                try
                {
                    // One try covers all properties. A failure keeps the properties already added
                    // and drops the rest.
                    foreach (EApi.AddProp ap in rc.AddProps)
                        m._AddProps.Add(new EdAddProp(rc, ap));
                }
                catch (Exception ex)
                {
                    ExternalLogger.Write("AddProps: " + ex.Message, "GetEdRcOut");
                }
                return m;
            }
            catch (Exception ex)
            {
                ExternalLogger.Write(ex.Message, "GetEdRcOut");
            }
            return null;
        }
    }
}
