using System;

namespace SylaVia
  {
  public sealed class Security_CL : _BaseLineClassif, IClassifList
    {
    public Security_CL() { }

    internal Security_CL( object isn, object name )
      {
      Isn = Convert.ToInt32( isn );
      Name = Convert.ToString( name );
      }

    public void FillByEapiSource( object source )
      {
      if ( source is EApi.Security s )
        {
        Isn = Convert.ToInt32( s.Isn );
        Name = Convert.ToString( s.Name );
        } //if ( source is EApi.Security s )
      else
      throw new Exception();
      } //End public void FillByEapiSource(object source )
    } //End public sealed class Security_CL
  } //End namespace SylaVia
