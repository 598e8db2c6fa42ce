/*
 * Lays out a file graph: folder cards in columns by depth, file rows inside each card, a
 * right-hand column for link targets outside the scanned files, and an endpoint rectangle per file
 * path for drawing links. Build is the entry point. It clears the previous output, creates a card
 * per visible folder stacked within its depth column, arranges the cards, then records endpoints
 * and external rows and sets the overall Size. User settings (column widths, dragged folder
 * positions, child alignment, row height) survive across Build calls and shape each new layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ralroto.Models.FileExplorer;

namespace ralroto.Forms.FileExplorer {
internal sealed class FileGraphLayout {
internal List<FileGraphCard> Cards { get; } = new List<FileGraphCard>();
internal List<FileGraphExternal> ExternalFiles { get; } = new List<FileGraphExternal>();
/// <summary>
/// Keyed by file path, case-insensitively. A file with a visible row maps to its row's band across
/// the full card width; a file hidden by collapsing maps to the header of the card that stands in
/// for it.
/// </summary>
internal Dictionary<string, Rect> Endpoints { get; } = new Dictionary<string, Rect>(StringComparer.OrdinalIgnoreCase);
internal Rect ExternalBounds { get; private set; }
internal Size Size { get; private set; } = new Size(1120, 640);
internal double ItemHeight { get; private set; } = DefaultRowHeight;
internal const double CardWidth = 300, HeaderHeight = 60, RowHeight = 48, DefaultRowHeight = 72;
internal const double MinimumRowHeight = 48, MaximumRowHeight = 160;
internal const double TextOffset = 40, MaximumCardWidth = 2000;
const double ColumnGap = 96, FolderGap = 28, FirstFolderTop = 56;
internal FileGraphChildAlignment ChildAlignment { get; private set; }
/// <summary>
/// Holds only folders that received their own card; absorbed subfolders are never added here.
/// </summary>
readonly Dictionary<string, FileGraphCard> _cardsByPath = new Dictionary<string, FileGraphCard>(StringComparer.OrdinalIgnoreCase);
/// <summary>
/// Maps each folder hidden under a "collapse subfolders" ancestor to the visible card that absorbs
/// it, so nested descendants chain to the same card.
/// </summary>
readonly Dictionary<string, FileGraphCard> _collapsedFolderCards = new Dictionary<string, FileGraphCard>(StringComparer.OrdinalIgnoreCase);
internal void SetChildAlignment(FileGraphChildAlignment alignment) {
    // Undefined values fall back to ByLevel. A real change drops stored card positions,
    // since they were set against the old arrangement.
    alignment = Enum.IsDefined(typeof(FileGraphChildAlignment), alignment)
        ? alignment
        : FileGraphChildAlignment.ByLevel;
    if(ChildAlignment == alignment) {
        return;
    }
    ChildAlignment = alignment;
    ClearFolderPositions();
}
internal void SetRowHeight(double height) {
    // NaN or infinity resets to 72; other values are clamped to 48..160, so 200 becomes 160 and 30
    // becomes 48.
    ItemHeight = double.IsNaN(height) || double.IsInfinity(height)
        ? DefaultRowHeight
        : Math.Max(MinimumRowHeight, Math.Min(MaximumRowHeight, height));
}
readonly Dictionary<int, double> _columnWidths = new Dictionary<int, double>();
/// <summary>
/// User-dragged top-left points per folder path. _preferredFolderPath is the most recently dragged
/// folder, which gets first claim on space when cards are arranged.
/// </summary>
readonly Dictionary<string, Point> _folderPositions = new Dictionary<string, Point>(StringComparer.OrdinalIgnoreCase);
string _preferredFolderPath = "";
internal void SetColumnWidth(int depth, double width) {
    if(depth < 0 || double.IsNaN(width) || double.IsInfinity(width)) {
        return;
    }
    // Widths are clamped to 300..2000, so a column can never be narrower than the default card.
    _columnWidths[depth] = Math.Max(CardWidth, Math.Min(MaximumCardWidth, width));
}
internal double GetColumnWidth(int depth) {
    return _columnWidths.TryGetValue(depth, out var width) ? width : CardWidth;
}
internal double GetColumnLeft(int depth) {
    depth = Math.Max(0, depth);
    // 396 is CardWidth plus ColumnGap (300 + 96); each shallower column's extra width shifts
    // deeper columns right. Example: depth 2 with column 0 set to 400 gives 40 + 792 + 100 = 932.
    return TextOffset + (depth * 396) + _columnWidths.Where(column => column.Key < depth).Sum(column => column.Value - CardWidth);
}
internal void SetFolderPosition(string path, Point position) {
    if(string.IsNullOrEmpty(path) || double.IsNaN(position.X) || double.IsNaN(position.Y) ||
        double.IsInfinity(position.X) || double.IsInfinity(position.Y)) {
        return;
    }
    // Negative coordinates are clamped to zero so a dragged card cannot leave the canvas's
    // top-left edge.
    _folderPositions[path] = new Point(Math.Max(0, position.X), Math.Max(0, position.Y));
    _preferredFolderPath = path;
}
internal void ClearUserLayout() {
    _columnWidths.Clear();
    ClearFolderPositions();
}
internal void ClearFolderPositions() {
    _folderPositions.Clear();
    _preferredFolderPath = "";
}
internal Rect GetThumbnailBounds(Rect rowBounds) {
    const double maximumPointSize = 112, margin = 8;
    // The thumbnail is a square of ItemHeight minus both margins, clamped to 24..112: 56 at the
    // default 72, and 112 at the 160 maximum.
    var pointSize = Math.Min(maximumPointSize, Math.Max(24, ItemHeight - (margin * 2)));
    return new Rect(
        rowBounds.Right - pointSize - margin,
        rowBounds.Top + ((rowBounds.Height - pointSize) / 2),
        pointSize,
        pointSize);
}
internal Rect GetRowTextBounds(Rect rowBounds) {
    // Text runs from 40 px inside the row to 8 px before the thumbnail, with a width of at least 1
    // so narrow rows still yield a valid rectangle.
    var left = rowBounds.Left + TextOffset;
    return new Rect(
        left,
        rowBounds.Top + 5,
        Math.Max(1, GetThumbnailBounds(rowBounds).Left - left - 8),
        rowBounds.Height - 10);
}
internal void Build(FileGraphSnapshot snapshot, HashSet<string> collapsed, bool unlinkedOnly,
  FileGraphVisibilityFilter visibility = null, HashSet<string> collapsedSubfolders = null) {
  // Every output collection and both lookup tables are rebuilt from scratch on each call; only the
  // user settings carry over.
  Cards.Clear(); ExternalFiles.Clear(); Endpoints.Clear(); _cardsByPath.Clear(); _collapsedFolderCards.Clear(); ExternalBounds = Rect.Empty;
  if(snapshot == null) { Size = new Size(1120, 640); return; }
  visibility = visibility ?? new FileGraphVisibilityFilter();
  collapsedSubfolders = collapsedSubfolders ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
  var folders = GetFolders(snapshot);
  var filesByFolder = snapshot.Files.GroupBy(file => file.FolderPath, StringComparer.OrdinalIgnoreCase)
    .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.OrdinalIgnoreCase);
  CreateFolderCards(snapshot, folders, filesByFolder, collapsed, unlinkedOnly, visibility, collapsedSubfolders);
  // Order matters. Endpoints copy row bounds, so they must be taken after cards are moved.
  // Collapsed endpoints only fill paths that have no row endpoint yet.
  ArrangeFolderCards(); SetRowEndpoints(); SetCollapsedEndpoints(snapshot, collapsed, visibility);
  if(!unlinkedOnly) CreateExternalFiles(snapshot, visibility);
  // With no cards, the fallback 1080 x 600 plus padding still exceeds the 1120 x 640 minimum.
  var width = Cards.Count == 0 ? 1080 : Cards.Max(card => card.Bounds.Right);
  var height = Cards.Count == 0 ? 600 : Cards.Max(card => card.Bounds.Bottom);
  if(!ExternalBounds.IsEmpty) {
    // The external column is placed right of every card, so its right edge replaces the width.
    width = ExternalBounds.Right;
    height = Math.Max(height, ExternalBounds.Bottom);
  }
  Size = new Size(Math.Max(1120, width + 48), Math.Max(640, height + 64));
}
static List<FileGraphFolder> GetFolders(FileGraphSnapshot snapshot) {
    var folders = snapshot.Folders.ToList();
    // The root is added at depth 0 if the snapshot lacks it. Sorting by depth means parents are
    // handled before their children, assuming a child's depth is greater than its parent's;
    // subfolder collapsing and branch alignment rely on that order.
    if(!folders.Any(folder => IsSamePath(folder.Path, snapshot.RootPath))) {
        folders.Add(new FileGraphFolder { Path = snapshot.RootPath, Depth = 0 });
    }
    return folders.OrderBy(folder => folder.Depth).ThenBy(folder => folder.Path, StringComparer.OrdinalIgnoreCase).ToList();
}
void CreateFolderCards(FileGraphSnapshot snapshot, List<FileGraphFolder> folders, Dictionary<string, List<FileGraphFile>> filesByFolder,
  HashSet<string> collapsed, bool unlinkedOnly, FileGraphVisibilityFilter visibility, HashSet<string> collapsedSubfolders) {
  var nextTopByDepth = new Dictionary<int, double>();
  foreach(var folder in folders) {
    // In unlinked-only mode, a folder is kept when it or any nested folder holds a visible file
    // with no links.
    if(!visibility.IsFolderVisible(folder.Path) || unlinkedOnly && !HasUnlinkedDescendant(folder.Path, snapshot.Files, visibility)) {
      continue;
    }
    // This check comes before card creation, so an absorbed folder gets no card and does not
    // advance its column's stacking position.
    if(TryCollapseSubfolder(folder)) {
      continue;
    }
    if(!filesByFolder.TryGetValue(folder.Path, out var allFiles)) allFiles = new List<FileGraphFile>();
    var visibleFiles = allFiles.Where(file => visibility.IsFileVisible(file.Path) && (!unlinkedOnly || file.HasNoLinks))
      .OrderBy(file => file.Kind.ToString(), StringComparer.OrdinalIgnoreCase).ThenBy(file => file.Path, StringComparer.OrdinalIgnoreCase).ToList();
    // Each depth column stacks its own cards from top 56, and the next card starts 28 px below the
    // previous one.
    var top = nextTopByDepth.TryGetValue(folder.Depth, out var depthTop) ? depthTop : FirstFolderTop;
    var card = CreateCard(folder, visibleFiles, collapsed.Contains(folder.Path), top);
    card.TotalFiles = allFiles.Count;
    // These counts use every folder and file in the snapshot, not just the visible rows.
    card.ChildFolders = folders.Count(child => IsSamePath(child.ParentPath, folder.Path));
    card.UnlinkedFiles = allFiles.Count(file => file.HasNoLinks);
    card.AreSubfoldersCollapsed = collapsedSubfolders.Contains(folder.Path);
    Cards.Add(card); _cardsByPath[folder.Path] = card;
    nextTopByDepth[folder.Depth] = top + card.Bounds.Height + FolderGap;
  }
}
/// <summary>
/// A folder is absorbed if its parent is already absorbed, or if its parent has a card with
/// subfolders collapsed. Example: when A collapses subfolders, A\B and A\B\C both map to A's card,
/// and its count becomes 2.
/// </summary>
bool TryCollapseSubfolder(FileGraphFolder folder) {
    if(string.IsNullOrEmpty(folder.ParentPath)) {
        return false;
    }
    if(!_collapsedFolderCards.TryGetValue(folder.ParentPath, out var parentCard)) {
        if(!_cardsByPath.TryGetValue(folder.ParentPath, out parentCard) || !parentCard.AreSubfoldersCollapsed) {
            return false;
        }
    }
    _collapsedFolderCards[folder.Path] = parentCard;
    parentCard.CollapsedSubfolderCount++;
    return true;
}
FileGraphCard CreateCard(FileGraphFolder folder, List<FileGraphFile> files, bool collapsed, double top) {
  // A collapsed card is header only; an expanded card with no files still reserves one row. Three
  // files at height 72 give 60 + 216 + 10 = 286.
  var detailHeight = collapsed ? 0 : Math.Max(1, files.Count) * ItemHeight;
  var cardHeight = HeaderHeight + detailHeight + 10;
  var left = GetColumnLeft(folder.Depth);
  var cardWidth = GetColumnWidth(folder.Depth);
  var position = new Point(left, top);
  var card = new FileGraphCard { Folder = folder, IsCollapsed = collapsed, Bounds = new Rect(position, new Size(cardWidth, cardHeight)) };
  card.Header = new Rect(position.X, position.Y, cardWidth, HeaderHeight);
  // Rows are inset 8 px on each side and are 4 px shorter than ItemHeight, which leaves a gap
  // between them.
  if(!collapsed) for(var i = 0; i < files.Count; i++) card.Rows.Add(new FileGraphRow { File = files[i], Bounds = new Rect(position.X + 8, position.Y + HeaderHeight + i * ItemHeight, cardWidth - 16, ItemHeight - 4) });
  return card;
}
internal static Rect GetSubfolderToggleBounds(FileGraphCard card) {
  // The toggle sits 8 px right of the header and appears only when the snapshot has child folders.
  return card.ChildFolders == 0
    ? Rect.Empty
    : new Rect(card.Header.Right + 8, card.Header.Top + 6, 20, 20);
}
/// <summary>
/// The occupied area includes the toggle and a 14 px margin on every side, so neighbouring cards
/// keep clear space between them.
/// </summary>
static Rect GetOccupiedBounds(FileGraphCard card) {
  var bounds = card.Bounds;
  bounds.Union(GetSubfolderToggleBounds(card));
  bounds.Inflate(14, 14);
  return bounds;
}
void ArrangeFolderCards() {
  if(ChildAlignment != FileGraphChildAlignment.ByLevel) {
    AlignChildBranches();
  }
  var occupied = new List<Rect>();
  // Cards are placed in this order: the most recently dragged folder, then other dragged folders,
  // then the rest in their existing order. Earlier cards keep their positions, and later ones are
  // pushed down below any overlap.
  foreach(var card in Cards.OrderByDescending(card => IsSamePath(card.Folder.Path, _preferredFolderPath))
      .ThenByDescending(card => _folderPositions.ContainsKey(card.Folder.Path))) {
    if(_folderPositions.TryGetValue(card.Folder.Path, out var position)) {
      MoveCard(card, position);
    }
    var cardBounds = GetOccupiedBounds(card);
    foreach(var other in occupied.Where(other => other.Left < cardBounds.Right && other.Right > cardBounds.Left)
        .OrderBy(other => other.Top)) {
      // After earlier pushes, a card may already sit below this rectangle; the overlap is checked
      // against its current position.
      if(cardBounds.Top >= other.Bottom || cardBounds.Bottom <= other.Top) {
        continue;
      }
      var moveDown = other.Bottom - cardBounds.Top;
      // The card moves down exactly to the other rectangle's bottom, and the working bounds shift
      // with it for the remaining checks.
      MoveCard(card, card.Bounds.TopLeft + new Vector(0, moveDown));
      cardBounds.Offset(0, moveDown);
    }
    occupied.Add(cardBounds);
  }
}
void AlignChildBranches() {
  // Only cards whose parent folder has its own card are grouped as children; all other cards are
  // roots, stacked from top 56.
  var childrenByParent = Cards.Where(card => _cardsByPath.ContainsKey(card.Folder.ParentPath ?? ""))
    .GroupBy(card => card.Folder.ParentPath, StringComparer.OrdinalIgnoreCase)
    .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.OrdinalIgnoreCase);
  var branches = GetBranchLayouts(childrenByParent);
  var tops = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
  var rootTop = FirstFolderTop;
  foreach(var root in Cards.Where(card => !_cardsByPath.ContainsKey(card.Folder.ParentPath ?? ""))) {
    tops[root.Folder.Path] = rootTop;
    rootTop += branches[root.Folder.Path].Height + FolderGap;
  }
  // Cards are in depth order, so each parent stores its children's branch tops before those
  // children are visited here.
  foreach(var card in Cards) {
    var branchTop = tops[card.Folder.Path];
    var branch = branches[card.Folder.Path];
    MoveCard(card, new Point(card.Bounds.Left, branchTop + branch.CardTop));
    if(!childrenByParent.TryGetValue(card.Folder.Path, out var children)) {
      continue;
    }
    var childTop = branchTop + branch.ChildrenTop;
    foreach(var child in children) {
      tops[child.Folder.Path] = childTop;
      childTop += branches[child.Folder.Path].Height + FolderGap;
    }
  }
}
Dictionary<string, FileGraphBranchLayout> GetBranchLayouts(Dictionary<string, List<FileGraphCard>> children) {
  var branches = new Dictionary<string, FileGraphBranchLayout>(StringComparer.OrdinalIgnoreCase);
  // Deepest cards come first, so every child's branch layout exists before its parent's is
  // computed.
  foreach(var card in Cards.OrderByDescending(card => card.Folder.Depth)) {
    children.TryGetValue(card.Folder.Path, out var branchChildren);
    branches[card.Folder.Path] = GetBranchLayout(card, branchChildren, branches);
  }
  return branches;
}
/// <summary>
/// Offsets are relative to the branch's top. Children stack with a 28 px gap. firstChildCenter ends
/// as the top of the first child card, and lastChildCenter as the bottom of the last one.
/// </summary>
FileGraphBranchLayout GetBranchLayout(FileGraphCard card, List<FileGraphCard> children,
    Dictionary<string, FileGraphBranchLayout> branches) {
  var layout = new FileGraphBranchLayout { Height = card.Bounds.Height };
  if(children == null || children.Count == 0) {
    return layout;
  }
  var childTop = 0.0;
  var firstChildCenter = double.PositiveInfinity;
  var lastChildCenter = 0.0;
  foreach(var child in children) {
    var childLayout = branches[child.Folder.Path];
    firstChildCenter = Math.Min(firstChildCenter, childTop + childLayout.CardTop);
    lastChildCenter = Math.Max(lastChildCenter, childTop + childLayout.CardTop + child.Bounds.Height);
    childTop += childLayout.Height + FolderGap;
  }
  if(ChildAlignment == FileGraphChildAlignment.CenteredOnParent) {
    // The parent is centred on its children's card span. A 130 px parent over two 130 px children
    // gives (0 + 288 - 130) / 2 = 79. A 400 px parent over one 100 px child gives -150, so the
    // children are pushed down 150 instead.
    var centeredCardTop = (firstChildCenter + lastChildCenter - card.Bounds.Height) / 2;
    layout.ChildrenTop = Math.Max(0, -centeredCardTop);
    layout.CardTop = centeredCardTop + layout.ChildrenTop;
  }
  // The branch is as tall as its lower extent: either the parent card or the children's stack. In
  // the 400 px example that is max(400, 250) = 400.
  layout.Height = Math.Max(layout.CardTop + card.Bounds.Height, childTop - FolderGap + layout.ChildrenTop);
  return layout;
}
/// <summary>
/// The header and all rows move by the same delta as the card, so everything inside keeps its
/// relative position.
/// </summary>
static void MoveCard(FileGraphCard card, Point position) {
  var delta = position - card.Bounds.TopLeft;
  var bounds = card.Bounds; bounds.Offset(delta); card.Bounds = bounds;
  var header = card.Header; header.Offset(delta); card.Header = header;
  foreach(var row in card.Rows) { var rowBounds = row.Bounds; rowBounds.Offset(delta); row.Bounds = rowBounds; }
}
void SetRowEndpoints() {
  foreach(var card in Cards) foreach(var row in card.Rows) Endpoints[row.File.Path] = new Rect(card.Bounds.Left, row.Bounds.Top, card.Bounds.Width, row.Bounds.Height);
}
void SetCollapsedEndpoints(FileGraphSnapshot snapshot, HashSet<string> collapsed, FileGraphVisibilityFilter visibility) {
  // Only visible files that have no row endpoint yet are handled here. Files in an absorbed folder
  // take the absorbing card's header first.
  foreach(var file in snapshot.Files.Where(file => visibility.IsFileVisible(file.Path) && !Endpoints.ContainsKey(file.Path))) {
    if(_collapsedFolderCards.TryGetValue(file.FolderPath, out var parentCard)) {
      Endpoints[file.Path] = parentCard.Header;
    }
    else if(collapsed.Contains(file.FolderPath) && _cardsByPath.TryGetValue(file.FolderPath, out var collapsedCard)) {
      Endpoints[file.Path] = collapsedCard.Header;
    }
  }
}
void CreateExternalFiles(FileGraphSnapshot snapshot, FileGraphVisibilityFilter visibility) {
  var scannedPaths = new HashSet<string>(snapshot.Files.Select(file => file.Path), StringComparer.OrdinalIgnoreCase);
  // One entry is made per distinct visible target that is external or outside the scanned files.
  // Targets are sorted by path, and a target is flagged external or missing if any link to it says
  // so.
  var targets = snapshot.Links.Where(link => (link.IsExternal || !scannedPaths.Contains(link.TargetPath)) &&
      visibility.IsFileVisible(link.TargetPath))
    .GroupBy(link => link.TargetPath, StringComparer.OrdinalIgnoreCase)
    .OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
    .ToList();
  if(targets.Count == 0) return;
  // The column sits 96 px right of the rightmost card. With no cards, 436 equals the left edge of
  // depth 1.
  var left = Cards.Count == 0 ? 436 : Cards.Max(card => card.Bounds.Right) + ColumnGap;
  // The first external row lines up with the top of the first folder's rows.
  var top = FirstFolderTop + HeaderHeight;
  for(var i = 0; i < targets.Count; i++) {
    var group = targets[i];
    var pathTextHeight = GetPathTextHeight(group.Key);
    // A row grows to fit the wrapped path text plus 27 px when that is taller than ItemHeight.
    var rowHeight = Math.Max(ItemHeight, pathTextHeight + 27);
    var file = new FileGraphExternal {
      Path = group.Key, IsExternal = group.Any(link => link.IsExternal), IsMissing = group.Any(link => link.IsMissing),
      PathTextHeight = pathTextHeight,
      Bounds = new Rect(left + 8, top, CardWidth - 16, rowHeight - 4)
    };
    ExternalFiles.Add(file); Endpoints[file.Path] = new Rect(left, file.Bounds.Top, CardWidth, file.Bounds.Height);
    top += rowHeight;
  }
  ExternalBounds = new Rect(left, FirstFolderTop, CardWidth, top - FirstFolderTop + 10);
}
double GetPathTextHeight(string path) {
  // Text is measured against the text width of a default-width row, matching the external rows,
  // which are always CardWidth wide.
  var textBounds = GetRowTextBounds(new Rect(0, 0, CardWidth - 16, ItemHeight - 4));
  var formattedText = new FormattedText(
    path ?? "", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
    new Typeface("Segoe UI"), 11.5, Brushes.Black, 1) { MaxTextWidth = textBounds.Width };
  return Math.Ceiling(formattedText.Height);
}
static bool HasUnlinkedDescendant(string folderPath, IEnumerable<FileGraphFile> files,
    FileGraphVisibilityFilter visibility) {
    return files.Any(file => file.HasNoLinks && visibility.IsFileVisible(file.Path) &&
        (IsSamePath(file.FolderPath, folderPath) || IsInsideFolder(file.FolderPath, folderPath)));
}
internal static bool IsInsideFolder(string path, string folder) {
    if(string.IsNullOrEmpty(path) || string.IsNullOrEmpty(folder)) return false;
    // Trailing separators are trimmed before one is appended, so "C:\a" and "C:\a\" match "C:\a\b"
    // but not "C:\ab".
    var trimmed = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    return path.StartsWith(trimmed + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
}
internal static bool IsSamePath(string first, string second) {
    // The comparison is ordinal and ignores case, and two null paths count as equal.
    return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
}
}
}
