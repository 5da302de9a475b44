/*
 * Contract for objects that expose an Int32 Id that can be read and written.
 */
namespace SelleVex.Enumerates {
    using System;

    public interface IIdentityContainer {
        Int32 Id { get; set; }
    }
}
