using System.Collections.Generic;
using Galvabex.Data.Model;
using Microsoft.UI.Xaml;
using Windows.Foundation;

namespace Galvabex.App.Gallery;

/// <summary>Which thumbnails a right click aimed at, and what chose them.</summary>
public readonly record struct GridMenuRequest(int Index, IReadOnlyList<string> Ids, bool WholeSelection, Point At);
