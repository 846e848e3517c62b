// Stand-in for a real browser engine (a renderer). Mono's System.Windows.Forms.WebBrowser parses and
// draws nothing itself: it hands the page to an engine (Gecko through libgluezilla, or the assembly
// that MONO_BROWSER_ENGINE names), and none is installed on these machines, so Document stays null
// and the program's browser code fails. With MONO_BROWSER_ENGINE=webkit Mono loads this assembly from
// beside the exe instead. It keeps the page as HTML text, shows that text (tags dropped, one line per
// block) with its links clickable, and raises the load and navigation events a real engine raises.
// No layout, CSS, images or scripts; the DOM members the program does not use throw.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;
using Forms = System.Windows.Forms;

namespace Mono.WebKit
{
    /// <summary>
    /// The engine behind one Mono WebBrowser control: the page text, the view showing it, and the
    /// events. Everything happens at once: setting a page raises Navigating, Navigated and
    /// DocumentCompleted before the setter returns.
    /// </summary>
    public class WebBrowser : IWebBrowser, INavigation
    {
        // Comments, content that is never shown, tags (name in group 3, attributes in 4), other
        // markup such as <!DOCTYPE>, and text (group 5).
        private static readonly Regex Tokens = new Regex(@"<!--.*?-->|<(head|style|script|title)\b.*?</\1\s*>|<(/?)(\w+)([^>]*)>|<[^>]*>|([^<]+)",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex Href = new Regex(@"\bhref\s*=\s*(?:'([^']*)'|""([^""]*)""|([^\s>]+))", RegexOptions.IgnoreCase);
        private const string Blocks = " div p tr table ul ol li h1 h2 h3 h4 h5 h6 hr pre body ";
        private Forms.WebBrowser _host;
        private PageView _view;
        private string _html = "";

        public WebBrowser()
        {
            Document = new Page(this);
        }

        public IDocument Document { get; }
        public IWindow Window => (IWindow)Document;
        public INavigation Navigation => this;
        public bool Initialized => _view != null;
        public bool Offline { get => false; set => throw Node.No; }

        /// <summary>The page as HTML text; setting it shows the new text.</summary>
        internal string Html
        {
            get => _html;
            set
            {
                _html = value;
                var links = new List<(int, int, int, string)>();
                _view?.Show(ToText(value, links).Split('\n'), links);
            }
        }

        internal string Url { get; private set; } = "about:blank";

        public bool Load(IntPtr handle, int width, int height)
        {
            // Mono calls this from the control's constructor with the control's own window handle.
            _host = (Forms.WebBrowser)Control.FromHandle(handle);
            _view = new PageView();
            _view.LinkClicked += href => Follow(href, false);
            _host.Controls.Add(_view);
            return true;
        }

        public void FocusIn(FocusOption focus) => _view.Focus();
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void Shutdown() { }
        public void Render(string html) => LoadHtml(html, "about:blank");
        public void Render(byte[] data) => throw Node.No;
        public void Render(string html, string uri, string contentType) => throw Node.No;
        public void ExecuteScript(string script) => throw Node.No;

        public bool CanGoBack => false;
        public bool CanGoForward => false;
        public int HistoryCount => 0;
        public void Go(string url) => Follow(url, true);
        public void Go(string url, LoadFlags flags) => Follow(url, true);
        public void Stop() { }
        public bool Back() => throw Node.No;
        public bool Forward() => throw Node.No;
        public void Home() => throw Node.No;
        // Mono refreshes the control whenever its form is enabled or disabled, as around every
        // modal dialog, and drops its Document meanwhile; the page is in memory, so a reload keeps
        // it and only finishes the load again.
        public void Reload() => LoadFinished?.Invoke(this, new LoadFinishedEventArgs(Url));
        public void Reload(ReloadOption option) => Reload();
        public void Go(int index) => throw Node.No;
        public void Go(int index, bool relative) => throw Node.No;

        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
#pragma warning disable 67 // never raised here
        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event ProgressChangedEventHandler ProgressChanged;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;
#pragma warning restore 67

        /// <summary>
        /// Loads a page: Mono turns LoadStarted into Navigating, LoadCommited into Navigated and
        /// LoadFinished into DocumentCompleted, after which its Document is ready.
        /// </summary>
        internal void LoadHtml(string html, string url)
        {
            LoadStarted?.Invoke(this, new LoadStartedEventArgs(url, null));
            Loaded(html, url);
        }

        private void Loaded(string html, string url)
        {
            Url = url;
            Html = html;
            LoadCommited?.Invoke(this, new LoadCommitedEventArgs(url));
            LoadFinished?.Invoke(this, new LoadFinishedEventArgs(url));
        }

        /// <summary>
        /// Follows a clicked link or Navigate(url). Navigating is raised through the control's own
        /// OnNavigating rather than through LoadStarted: Mono's LoadStarted handler drops the
        /// control's Document until the load ends and never hands Cancel back, whereas with a real
        /// engine the page stays usable in the handler and Cancel stops the navigation. A cancelled
        /// click leaves the page as it is; Navigate has already dropped Document, so after it the
        /// load is finished again to bring it back. Nothing is fetched: an address that goes ahead
        /// shows an empty page.
        /// </summary>
        private void Follow(string href, bool fromNavigate)
        {
            // A relative href resolves against the page's about: address, so 'browse|' arrives as
            // "about:browse|".
            string url = Regex.IsMatch(href, "^[A-Za-z][A-Za-z0-9+.-]*:") ? href : "about:" + href;
            var e = new WebBrowserNavigatingEventArgs(new Uri(url), null);
            typeof(Forms.WebBrowser).GetMethod("OnNavigating", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_host, new object[] { e });
            if (!e.Cancel)
                Loaded("", url);
            else if (fromNavigate)
                LoadFinished?.Invoke(this, new LoadFinishedEventArgs(Url));
        }

        /// <summary>
        /// The page's text as shown: tags dropped, white space collapsed, a line break at each block
        /// and &lt;br&gt;, entities decoded. Adds each link's line, columns and href to links.
        /// </summary>
        private static string ToText(string html, List<(int Line, int Start, int End, string Href)> links)
        {
            var text = new StringBuilder();
            string href = null;
            int line = 0, lineStart = 0, linkStart = 0;
            foreach (Match m in Tokens.Matches(html))
            {
                string name = m.Groups[3].Value.ToLowerInvariant();
                bool atLineStart = text.Length == lineStart;
                if (m.Groups[5].Success)
                {
                    string s = WebUtility.HtmlDecode(Regex.Replace(m.Value, @"\s+", " "));
                    text.Append(atLineStart || text[text.Length - 1] == ' ' ? s.TrimStart(' ') : s);
                }
                else if (name == "a" && m.Groups[2].Length == 0)
                {
                    var h = Href.Match(m.Groups[4].Value);
                    href = h.Success ? WebUtility.HtmlDecode(h.Groups[1].Value + h.Groups[2].Value + h.Groups[3].Value) : null;
                    linkStart = text.Length;
                }
                else if (name == "a")
                {
                    // A link broken by a line break counts from the start of its last line.
                    if (href != null)
                        links.Add((line, Math.Max(linkStart, lineStart) - lineStart, text.Length - lineStart, href));
                    href = null;
                }
                else if (name == "br" || Blocks.Contains(" " + name + " ") && !atLineStart)
                {
                    text.Append('\n');
                    line++;
                    lineStart = text.Length;
                }
                else if ((name == "td" || name == "th") && !atLineStart && text[text.Length - 1] != ' ')
                    text.Append(' ');
            }
            return text.ToString();
        }

        /// <summary>
        /// An offset is the line of that place in the page times the line height, as ScrollTo takes it.
        /// </summary>
        internal int OffsetOf(int htmlIndex) =>
            _view == null ? 0 : ToText(_html.Substring(0, htmlIndex), new List<(int, int, int, string)>()).Count(c => c == '\n') * _view.Font.Height;

        internal void ScrollTo(int y)
        {
            if (_view != null)
                _view.AutoScrollPosition = new Point(0, y);
        }
    }

    /// <summary>
    /// Shows the page's text: its lines one under another, without wrapping and with scroll bars
    /// when needed, links in the page's link colour. Only the visible lines are drawn; a click on a
    /// link raises LinkClicked.
    /// </summary>
    internal class PageView : ScrollableControl
    {
        private static readonly StringFormat Format = new StringFormat(StringFormat.GenericTypographic)
            { FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap };
        private string[] _lines = new string[0];
        private ILookup<int, (int Line, int Start, int End, string Href)> _links;

        internal PageView()
        {
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            AutoScroll = true;
            DoubleBuffered = true;
            Show(_lines, new List<(int, int, int, string)>());
        }

        internal event Action<string> LinkClicked;

        internal void Show(string[] lines, List<(int Line, int Start, int End, string Href)> links)
        {
            _lines = lines;
            _links = links.ToLookup(l => l.Line);
            string longest = lines.OrderByDescending(l => l.Length).FirstOrDefault() ?? "";
            AutoScrollMinSize = new Size(TextRenderer.MeasureText(longest, Font).Width + 8, lines.Length * Font.Height + 8);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int first = -AutoScrollPosition.Y / Font.Height;
            for (int i = first; i < _lines.Length && (i - first - 1) * Font.Height < ClientSize.Height; i++)
            {
                int column = 0;
                foreach (var link in _links[i])
                {
                    Draw(e.Graphics, i, column, link.Start, ForeColor);
                    Draw(e.Graphics, i, link.Start, link.End, Color.FromArgb(26, 95, 180));
                    column = link.End;
                }
                Draw(e.Graphics, i, column, _lines[i].Length, ForeColor);
            }
        }

        private void Draw(Graphics g, int line, int from, int to, Color color)
        {
            if (to <= from)
                return;
            using (var brush = new SolidBrush(color))
                g.DrawString(_lines[line].Substring(from, to - from), Font, brush, X(g, line, from), 4 + line * Font.Height + AutoScrollPosition.Y, Format);
        }

        private float X(Graphics g, int line, int column) =>
            4 + AutoScrollPosition.X + g.MeasureString(_lines[line].Substring(0, column), Font, PointF.Empty, Format).Width;

        private string LinkAt(Point p)
        {
            int line = (p.Y - 4 - AutoScrollPosition.Y) / Font.Height;
            using (var g = CreateGraphics())
                return _links[line].FirstOrDefault(l => p.X >= X(g, line, l.Start) && p.X < X(g, line, l.End)).Href;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = LinkAt(e.Location) != null ? Cursors.Hand : Cursors.Default;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            string href = LinkAt(e.Location);
            if (e.Button == MouseButtons.Left && href != null)
                LinkClicked?.Invoke(href);
        }
    }

    /// <summary>The DOM node members that the program does not use: they throw.</summary>
    internal abstract class Node : INode
    {
        internal static System.Exception No => new NotSupportedException("The stand-in browser engine does not support this.");
        protected readonly WebBrowser Engine;

        protected Node(WebBrowser engine) { Engine = engine; }

        public INode InsertBefore(INode newChild, INode refChild) => throw No;
        public INode ReplaceChild(INode newChild, INode oldChild) => throw No;
        public INode RemoveChild(INode child) => throw No;
        public INode AppendChild(INode child) => throw No;
        public void FireEvent(string eventName) => throw No;
        public void AttachEventHandler(string eventName, EventHandler handler) => throw No;
        public void DetachEventHandler(string eventName, EventHandler handler) => throw No;
        public void AttachEventHandler(string eventName, Delegate handler) => throw No;
        public void DetachEventHandler(string eventName, Delegate handler) => throw No;
        public IAttributeCollection Attributes => throw No;
        public INodeList ChildNodes => throw No;
        public INode FirstChild => throw No;
        public INode LastChild => throw No;
        public string LocalName => throw No;
        public INode Next => throw No;
        public IDocument Owner => throw No;
        public INode Parent => throw No;
        public INode Previous => throw No;
        public NodeType Type => throw No;
        public string Value { get => throw No; set => throw No; }
        public IntPtr AccessibleObject => throw No;
#pragma warning disable 67 // never raised here
        public event NodeEventHandler Click, DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseOver, MouseUp, OnFocus, OnBlur;
#pragma warning restore 67
    }

    /// <summary>
    /// An element of the page: the whole document, the body, or the element with an id. It finds
    /// its part of the page text anew at each use, so it reads and writes the current page.
    /// </summary>
    internal class Element : Node, IElement
    {
        internal const string BodyTag = @"<(body)\b";
        private readonly string _startTag;

        /// <summary>startTag: a pattern for the element's start tag, its name in group 1; null for the whole document.</summary>
        internal Element(WebBrowser engine, string startTag) : base(engine) { _startTag = startTag; }

        /// <summary>
        /// The element's place in the page text: Start to End is all of it, InnerStart to InnerEnd
        /// its content. The whole page, with no Tag, is the document and a body with no body tag.
        /// </summary>
        private (string Tag, int Start, int InnerStart, int InnerEnd, int End) Find()
        {
            string html = Engine.Html;
            var open = _startTag == null ? Match.Empty : Regex.Match(html, _startTag, RegexOptions.IgnoreCase);
            if (!open.Success && _startTag != null && _startTag != BodyTag)
                throw new InvalidOperationException("The element is no longer in the page.");
            if (!open.Success)
                return (null, 0, 0, html.Length, html.Length);
            string tag = open.Groups[1].Value;
            int innerStart = html.IndexOf('>', open.Index) + 1, depth = 1;
            foreach (Match m in new Regex(@"<(/?)" + tag + @"\b[^>]*>", RegexOptions.IgnoreCase).Matches(html, innerStart))
                if (m.Groups[1].Length == 0)
                    depth++;
                else if (--depth == 0)
                    return (tag, open.Index, innerStart, m.Index, m.Index + m.Length);
            return (tag, open.Index, innerStart, html.Length, html.Length);
        }

        private void Replace(int from, int to, string html) => Engine.Html = Engine.Html.Substring(0, from) + html + Engine.Html.Substring(to);

        public string InnerHTML
        {
            get { var p = Find(); return Engine.Html.Substring(p.InnerStart, p.InnerEnd - p.InnerStart); }
            set { var p = Find(); Replace(p.InnerStart, p.InnerEnd, value); }
        }

        public string OuterHTML
        {
            // As Internet Explorer's engine does, a block element's outer HTML begins with a line break.
            get { var p = Find(); return (p.Tag != null && Regex.IsMatch(p.Tag, "^(body|div|p|table|ul|ol|h[1-6])$", RegexOptions.IgnoreCase) ? "\r\n" : "") + Engine.Html.Substring(p.Start, p.End - p.Start); }
            // Mono's DocumentText setter loads a page through the document element.
            set { if (_startTag == null) Engine.LoadHtml(value, "about:blank"); else throw No; }
        }

        public string Style
        {
            get => throw No;
            set
            {
                var p = Find();
                if (p.Tag == null)
                    return;
                string startTag = Engine.Html.Substring(p.Start, p.InnerStart - p.Start), style = " style='" + value + "'";
                var old = Regex.Match(startTag, @"\sstyle\s*=\s*(""[^""]*""|'[^']*'|[^\s>]*)", RegexOptions.IgnoreCase);
                Replace(p.Start, p.InnerStart, old.Success ? startTag.Remove(old.Index, old.Length).Insert(old.Index, style) : startTag.Insert(1 + p.Tag.Length, style));
            }
        }

        public void ScrollIntoView(bool alignWithTop) => Engine.ScrollTo(OffsetTop);
        public int OffsetTop => Engine.OffsetOf(Find().Start);
        public int OffsetLeft => 0;
        public int OffsetWidth => 0;
        public int OffsetHeight => 0;

        public IElement AppendChild(IElement child) => throw No;
        public void Blur() => throw No;
        public void Focus() => throw No;
        public bool HasAttribute(string name) => throw No;
        public string GetAttribute(string name) => throw No;
        public IElementCollection GetElementsByTagName(string id) => throw No;
        public void SetAttribute(string name, string value) => throw No;
        public IElementCollection All => throw No;
        public IElementCollection Children => throw No;
        public int ClientWidth => throw No;
        public int ClientHeight => throw No;
        public int ScrollHeight => throw No;
        public int ScrollWidth => throw No;
        public int ScrollLeft { get => throw No; set => throw No; }
        public int ScrollTop { get => throw No; set => throw No; }
        public IElement OffsetParent => throw No;
        public string InnerText { get => throw No; set => throw No; }
        public string OuterText { get => throw No; set => throw No; }
        public int TabIndex { get => throw No; set => throw No; }
        public string TagName => throw No;
        public bool Disabled { get => throw No; set => throw No; }
        public Stream ContentStream => throw No;
    }

    /// <summary>
    /// The document: the page as a whole, its body and its elements by id. With no frames it is
    /// also its own window, for scrolling and focus.
    /// </summary>
    internal class Page : Node, IDocument, IWindow
    {
        internal Page(WebBrowser engine) : base(engine) { }

        public IElement DocumentElement => new Element(Engine, null);
        public IElement Body => new Element(Engine, Element.BodyTag);
        public string Url => Engine.Url;
        public string Charset { get => "utf-8"; set => throw No; }
        public IWindow Window => this;
        public IDocument Document => this;
        public void ScrollTo(int x, int y) => Engine.ScrollTo(y);
        public void Focus() => Engine.FocusIn(FocusOption.None);

        public IElement GetElementById(string id)
        {
            string startTag = @"<(\w+)[^>]*?\bid\s*=\s*['""]?" + Regex.Escape(id) + @"['""\s/>]";
            return Regex.IsMatch(Engine.Html, startTag, RegexOptions.IgnoreCase) ? new Element(Engine, startTag) : null;
        }

        public IAttribute CreateAttribute(string name) => throw No;
        public IElement CreateElement(string tagName) => throw No;
        public IElement GetElement(int x, int y) => throw No;
        public IElementCollection GetElementsByTagName(string id) => throw No;
        public void Write(string text) => throw No;
        public string InvokeScript(string script) => throw No;
        public IElement Active => throw No;
        public string ActiveLinkColor { get => throw No; set => throw No; }
        public IElementCollection Anchors => throw No;
        public IElementCollection Applets => throw No;
        public string Background { get => throw No; set => throw No; }
        public string BackColor { get => throw No; set => throw No; }
        public string Cookie { get => throw No; set => throw No; }
        public IDocumentType DocType => throw No;
        public string Domain => throw No;
        public string ForeColor { get => throw No; set => throw No; }
        public IElementCollection Forms => throw No;
        public IElementCollection Images => throw No;
        public IDOMImplementation Implementation => throw No;
        public string LinkColor { get => throw No; set => throw No; }
        public IElementCollection Links => throw No;
        public IStylesheetList Stylesheets => throw No;
        public string Title { get => throw No; set => throw No; }
        public string VisitedLinkColor { get => throw No; set => throw No; }
        public void Open(string url) => throw No;
        public IWindowCollection Frames => throw No;
        public string Name { get => throw No; set => throw No; }
        IWindow IWindow.Parent => throw No;
        public string StatusText => throw No;
        public IWindow Top => throw No;
        public IHistory History => throw No;

        // Mono's HtmlWindow subscribes to Load and Unload each time it wraps the window; nothing
        // is kept.
        public event EventHandler LoadStopped { add { } remove { } }
        public event EventHandler Load { add { } remove { } }
        public event EventHandler Unload { add { } remove { } }
        public event EventHandler Error { add { } remove { } }
        public event EventHandler Scroll { add { } remove { } }
        event EventHandler IWindow.OnFocus { add { } remove { } }
        event EventHandler IWindow.OnBlur { add { } remove { } }
    }
}
