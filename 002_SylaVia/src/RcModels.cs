/*
 * Turns loosely typed values into immutable records. AddrModel converts its nine dynamic inputs
 * once in the constructor into typed read-only properties. BaseDeloRecord carries only an integer
 * Isn for derived records.
 */
namespace SylaVia
{
 using System;

 [Obsolete("merge with RcAddr")]
 public sealed class AddrModel
 {
  /// <summary>
  /// The arguments are dynamic, so each Convert call picks its overload from the runtime type of
  /// the value.
  /// </summary>
  public AddrModel(
   dynamic isnRefSend, dynamic isnRefDoc, 
   dynamic sendPerson, 
   dynamic isnDelivery, dynamic sendDate, 
   dynamic isnContact, dynamic note, 
   dynamic regN, dynamic regDate)
  {
   IsnRefSend = Convert.ToInt32(isnRefSend);
   IsnRefDoc = Convert.ToInt32(isnRefDoc);

   SendPerson = Convert.ToString(sendPerson);

   // DBNull becomes null. A value that fails to convert is swallowed and also leaves null, so bad
   // input here never stops construction.
   try 
   {
    IsnDelivery = isnDelivery is DBNull ? default(int?) : Convert.ToInt32(isnDelivery);
   }
   catch(Exception) { }
   SendDate = GarbeVio.EdConvert.ToDateTime_N(sendDate);

   try 
   {
    IsnContact = isnContact is DBNull ? default(int?) : Convert.ToInt32(isnContact);
   }
   catch(Exception) { }

   Note = Convert.ToString(note);

   RegN = Convert.ToString(regN);
   RegDate = GarbeVio.EdConvert.ToDateTime_N(regDate);
  }

  public int IsnRefSend { get; }
  public int IsnRefDoc { get; }
  public string SendPerson { get; }
  public int? IsnDelivery { get; }
  public DateTime? SendDate { get; }
  public int? IsnContact { get; }
  public string Note { get; }
  public string RegN { get; }
  public DateTime? RegDate { get; }
 }

 public abstract class BaseDeloRecord
 {
  /// <summary>
  /// Because the constructor is internal, only types in this assembly can derive from this class.
  /// </summary>
  internal BaseDeloRecord(int isn)
  {
   Isn = isn;
  }

  public int Isn { get; }
 }
}
