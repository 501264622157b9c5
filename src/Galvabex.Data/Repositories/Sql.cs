using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Galvabex.Data.Repositories;

/// <summary>
/// Internal statement construction helpers shared by the repositories. Every value reaches a
/// command through a named, bound parameter, with one exception: <see cref="BindList{T}"/> generates
/// its placeholders from its own indexes, where no value outside this class's control enters the text.
/// </summary>
internal static class Sql
{
    /// <summary>
    /// Upper bound on parameters per statement when a list is expanded into an IN clause.
    /// </summary>
    internal const int MaxBoundIds = 500;

    internal static SqliteCommand Command(SqliteConnection connection, SqliteTransaction? transaction, string sql)
    {
        SqliteCommand command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        return command;
    }

    /// <summary>
    /// Bind a value as a named parameter; null is bound as <see cref="DBNull"/>.
    /// </summary>
    internal static void Bind(SqliteCommand command, string name, object? value) =>
        command.Parameters.AddWithValue(name, value ?? DBNull.Value);

    /// <summary>
    /// Expand a list of values into positional <c>$p0</c>, <c>$p1</c>, … placeholders. The
    /// generated text contains only the value list's own index strings.
    /// </summary>
    internal static string BindList<T>(SqliteCommand command, IReadOnlyList<T> values)
    {
        string[] names = new string[values.Count];
        for (int i = 0; i < values.Count; i++)
        {
            // Names restart at $p0 for each call, so each chunk needs its own command to avoid
            // duplicate parameter names.
            string name = "$p" + i.ToString(CultureInfo.InvariantCulture);
            names[i] = name;
            // Null entries pass through to AddWithValue as null without the DBNull substitution
            // Bind applies.
            command.Parameters.AddWithValue(name, values[i]!);
        }
        // For three values this yields "$p0, $p1, $p2".
        return string.Join(", ", names);
    }

    internal static IEnumerable<IReadOnlyList<T>> Chunks<T>(IReadOnlyList<T> values)
    {
        for (int start = 0; start < values.Count; start += MaxBoundIds)
        {
            // The last chunk holds the remainder, e.g. 1,050 values give chunks of 500, 500 and
            // 50; an empty input yields no chunks.
            int count = Math.Min(MaxBoundIds, values.Count - start);
            // Each chunk is copied into a fresh array, so later changes to the source list do not
            // alter chunks already yielded.
            T[] chunk = new T[count];
            for (int i = 0; i < count; i++)
            {
                chunk[i] = values[start + i];
            }
            yield return chunk;
        }
    }
}
