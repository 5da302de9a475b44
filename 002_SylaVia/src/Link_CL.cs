/*
 * Represents a link classifier entry paired with its reverse link, filled from an EApi.Link whose
 * source object is kept so the back link can be built later; DisplayValue joins both names.
 */
using System;
using Newtonsoft.Json;

namespace SylaVia
  {
  public sealed class Link_CL : _BaseLineClassif, IClassifList
    {
    public Link_CL() { }

    internal Link_CL( object isn, object name )
      {
      Isn = Convert.ToInt32( isn );
      Name = Convert.ToString( name );
      }

    public Link_CL BackLink { get; internal set; }

    [ JsonIgnore ]
    public override string DisplayValue
      {
      get
      {
      // With no back link, the null-conditional yields null and the text ends with the separator.
      return Name + " - " + BackLink?.Name;
      }
      }

    public void FillByEapiSource( object source )
      {
      if ( source is EApi.Link s )
        {
        Isn = Convert.ToInt32( s.Isn );
        Name = Convert.ToString( s.Name );

        _source = s;
        } //if ( source is EApi.Link s )
      else
      throw new Exception();
      } //End public void FillByEapiSource(object source )

    /// <summary>
    /// Requires FillByEapiSource to have run first, since the dynamic access on a null _source
    /// throws.
    /// </summary>
    internal void FillBackLink( )
      {
      BackLink = new Link_CL( );
      BackLink.FillByEapiSource( _source.BackLink );
      }

    #region private:
    private dynamic _source;
    #endregion private:
    } //End public sealed class Link_CL
  } //End namespace SylaVia
