/*
 * Declares read-only ids, creation and update times and a version for records.
 */
using System;

namespace Core.DB.Interfaces;

public interface IBson
{
    string Id { get; }
    string Lid { get; }
    DateTimeOffset Created { get; }
    DateTimeOffset? Updated { get; }
    Version Version { get; }

}
