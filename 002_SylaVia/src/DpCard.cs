/*
 * Holds a card's number, due code and name, converted from loosely typed values, plus a main flag,
 * document groups and permission arrays that only this assembly assigns after creation.
 */
using System;
using System.Collections.Generic;

namespace SylaVia
  {
  public sealed class DpCard
    {
    internal DpCard( object isn, object due, object name )
      {
      // Convert.ToInt32 throws on non-numeric input, while a null value becomes zero.
      Isn = Convert.ToInt32( isn );
      Due = Convert.ToString( due );
      Name = Convert.ToString( name );
      }
    public bool IsMain { get; internal set; }

    public int Isn { get; }

    public string Due { get; }

    public string Name { get; }

    public List<EdDocGroupModel> DocGroups { get; internal set; }

    public CardPermission [ ] Permissions { get; internal set; }

    public FuncList [ ] PermissionsG { get; internal set; }

    } //End Public Class
  } //End namespace
