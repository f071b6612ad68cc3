/*
 * Contract for objects exposing an identifier and returning their state as a string-keyed
 * dictionary.
 */
using System.Collections.Generic;

namespace ZaldaTix
{
    public interface ISaveable
    {
        string SaveId { get; }

        Dictionary<string, object> Save();
    }
}
