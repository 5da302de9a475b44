/*
 * Two subscriber states, Active and Inactive, each carrying a Russian description.
 */
using System.ComponentModel;

namespace SelleVex.jalneLio
{
    public enum SubscriberStatusKind
    {
        [Description("Активный")]
        Active,
        [Description("Неактивный")]
        Inactive
    }
}
