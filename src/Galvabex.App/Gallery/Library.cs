using Galvabex.Data.Model;

using GalvabexDatabase = Galvabex.Data.GalvabexDatabase;

namespace Galvabex.App.Gallery;

/// <summary>Everything one open gallery shows</summary>
/// <remarks>
/// <para>
/// Holds the database and the <see cref="MediaSpine" /> because they must live exactly as long as one another.
/// </para>
/// <para>
/// Disposing the library closes its database. Every element is a metadata projection, so nothing here is a copy
/// of a photo.
/// </para>
/// </remarks>
public sealed class Library : IDisposable
{
    private readonly GalvabexDatabase _db;

    private bool _disposed;

    /// <summary>
    /// Days is built from the same spine passed in, so the two always describe the same items.
    /// </summary>
    private Library(GalvabexDatabase db, MediaSpine spine)
    {
        _db = db;
        Spine = spine;

        Days = DayIndex.Build(spine);
    }

    /// <summary>The open database</summary>
    public GalvabexDatabase Database => _db;

    /// <summary>The spine of the library</summary>
    /// <remarks>Settable only so <see cref="RefreshAsync" /> may replace it in place</remarks>
    public MediaSpine Spine { get; private set; }

    /// <summary>Where each day starts, for the rail</summary>
    public DayIndex Days { get; private set; }

    /// <summary>Every item in the spine</summary>
    public int Count => Spine.Count;

    /// <summary>Opens a database and reads its whole spine into memory</summary>
    /// <param name="path">An existing <c>galvabex.db</c></param>
    /// <returns>The library, with <see cref="Spine" /> already read</returns>
    /// <remarks>
    /// The open and the read are one action: if the read fails the database is closed again and nothing is
    /// returned
    /// </remarks>
    public static async Task<Library> OpenAsync(string path, CancellationToken cancellationToken = default)
    {
        // Opening happens outside the try: if it fails there is no database to close yet.
        var db = await OpenDatabaseAsync(path, cancellationToken)
            .ConfigureAwait(false);

        // Reading can fail even when the open succeeded.
        // The library has not been constructed, so the only thing holding our database is us

        try
        {
            return await AdoptAsync(db, cancellationToken)
                .ConfigureAwait(false);
        }
        catch
        {
            // Disposed only on failure; on success the new Library owns the database and closes it
            // on Dispose.
            db.Dispose();

            throw;
        }
    }

    /// <summary>Opens a database without indexing it</summary>
    /// <remarks>For when the code wants the connection before knowing what it contains</remarks>
    public static Task<GalvabexDatabase> OpenDatabaseAsync(string path, CancellationToken cancellationToken = default)
        => GalvabexDatabase.OpenAsync(path, cancellationToken);

    /// <summary>Indexes a database the caller already opened</summary>
    public static async Task<Library> AdoptAsync(GalvabexDatabase database, CancellationToken cancellationToken = default)
    {
        // Rejected before any read so a null database never reaches LoadSpineAsync.
        ArgumentNullException.ThrowIfNull(database);

        var spine = await database.Media
            .LoadSpineAsync(cancellationToken)
            .ConfigureAwait(false);

        return new(database, spine);
    }

    /// <summary>Reads a stretch of the spine the grid is about to show</summary>
    /// <param name="offset">First row into the whole spine</param>
    /// <param name="limit">Most rows to fetch</param>
    /// <returns>Rows in spine order</returns>
    public Task<IReadOnlyList<MediaRow>> WindowAsync(int offset, int limit, CancellationToken cancellationToken = default)
        => _db.Media.FetchWindowAsync(offset, limit, cancellationToken);

    /// <summary>Rereads the spine picking up anything imported while the gallery was open</summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        // The new spine is read fully before either property changes, so a failed or cancelled
        // read leaves the old Spine and Days untouched.
        var spine = await _db.Media
            .LoadSpineAsync(cancellationToken)
            .ConfigureAwait(false);

        // Spine and Days are assigned one after the other, so a reader between the two lines can
        // see a new spine with the old day index.
        Spine = spine;
        Days = DayIndex.Build(spine);
    }

    /// <inheritdoc cref="IDisposable.Dispose" />
    public void Dispose()
    {
        // A second Dispose is a no-op, so the database is disposed at most once.
        if (_disposed) { return; }

        _disposed = true;

        _db.Dispose();
    }
}
