// Заглушка (stand-in): HTML-движок для элемента WebBrowser под Mono.
// Mono загружает сборку "mono-webkit" при MONO_BROWSER_ENGINE=webkit (каталог сборки в MONO_PATH).
// Страница, заданная через DocumentText, хранится как есть, её текст без тегов показывается
// в TextBox внутри элемента WebBrowser, после чего генерируется LoadFinished (ReadyState = Complete).
// Члены, которые WinForms не вызывает, оставлены пустыми.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

#pragma warning disable 67

namespace Mono.WebKit
{
    /// <summary>
    /// Движок страницы элемента WebBrowser и его навигация (WinForms вызывает Reload при смене Enabled)
    /// </summary>
    public class WebBrowser : IWebBrowser, INavigation
    {
        private Document document;
        private TextBox textBox;

        public WebBrowser()
        {
            document = new Document(this);
        }

        /// <summary>
        /// Подключение к элементу WebBrowser: текст страницы выводится в TextBox внутри него
        /// </summary>
        public bool Load(IntPtr handle, int width, int height)
        {
            textBox = new TextBox();
            textBox.Multiline = true;
            textBox.ReadOnly = true;
            textBox.ScrollBars = ScrollBars.Vertical;
            textBox.Size = new System.Drawing.Size(width, height);
            textBox.Dock = DockStyle.Fill;
            Control.FromHandle(handle).Controls.Add(textBox);
            return true;
        }

        /// <summary>
        /// Показать страницу: текст без тегов, затем событие окончания загрузки
        /// </summary>
        internal void ShowPage(string html)
        {
            // This stub shows the page as plain text rather than rendering the HTML as a browser
            // engine would. Break, row and list tags become line breaks, other tags are dropped,
            // entities are decoded and runs of blank lines collapse. For example, "<li>a</li><li>b
            // &amp; c</li>" becomes the two lines "a" and "b & c".
            string text = Regex.Replace(html, "<(br|/?tr|/?li|/?ul)\\b[^>]*>", "\r\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", String.Empty));
            textBox.Text = Regex.Replace(text, "(\\s*\r\n)+\\s*", "\r\n").Trim();

            if (LoadFinished != null)
            {
                // The event is raised synchronously from the OuterHTML setter, and the address is
                // always "about:blank" whatever page was set.
                LoadFinished(this, new LoadFinishedEventArgs("about:blank"));
            }
        }

        public IDocument Document { get { return document; } }
        public INavigation Navigation { get { return this; } }
        public bool Initialized { get { return true; } }
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;
        public event LoadFinishedEventHandler LoadFinished;
        public IWindow Window { get { return null; } }
        public bool Offline { get { return false; } set { } }
        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void Render(byte[] data) { }
        public void Render(string html) { }
        public void Render(string html, string uri, string contentType) { }
        public void ExecuteScript(string script) { }

        // страница задана текстом: перезагружать и переходить некуда
        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 0; } }
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public void Home() { }
        public void Reload() { }
        public void Reload(ReloadOption option) { }
        public void Stop() { }
        public void Go(int index) { }
        public void Go(int index, bool relative) { }
        public void Go(string url) { }
        public void Go(string url, LoadFlags flags) { }
    }

    /// <summary>
    /// Документ страницы, он же её корневой элемент (DocumentElement)
    /// </summary>
    public class Document : IDocument, IElement
    {
        private WebBrowser browser;
        private string html = String.Empty;

        public Document(WebBrowser browser)
        {
            this.browser = browser;
        }

        public IElement DocumentElement { get { return this; } }
        public string Url { get { return "about:blank"; } }

        /// <summary>
        /// Текст страницы; при записи страница показывается
        /// </summary>
        public string OuterHTML
        {
            get { return html; }
            set
            {
                html = value;
                browser.ShowPage(value);
            }
        }
        public event EventHandler LoadStopped;
        public IElement Active { get { return null; } }
        public string ActiveLinkColor { get { return null; } set { } }
        public IElementCollection Anchors { get { return null; } }
        public IElementCollection Applets { get { return null; } }
        public string Background { get { return null; } set { } }
        public string BackColor { get { return null; } set { } }
        public IElement Body { get { return null; } }
        public string Charset { get { return null; } set { } }
        public string Cookie { get { return null; } set { } }
        public IDocumentType DocType { get { return null; } }
        public string Domain { get { return null; } }
        public string ForeColor { get { return null; } set { } }
        public IElementCollection Forms { get { return null; } }
        public IElementCollection Images { get { return null; } }
        public IDOMImplementation Implementation { get { return null; } }
        public string LinkColor { get { return null; } set { } }
        public IElementCollection Links { get { return null; } }
        public IStylesheetList Stylesheets { get { return null; } }
        public string Title { get { return null; } set { } }
        public string VisitedLinkColor { get { return null; } set { } }
        public IWindow Window { get { return null; } }
        public IAttribute CreateAttribute(string name) { return null; }
        public IElement CreateElement(string tagName) { return null; }
        public IElement GetElementById(string id) { return null; }
        public IElement GetElement(int x, int y) { return null; }
        public IElementCollection GetElementsByTagName(string id) { return null; }
        public void Write(string text) { }
        public string InvokeScript(string script) { return null; }
        public IElementCollection All { get { return null; } }
        public IElementCollection Children { get { return null; } }
        public int ClientWidth { get { return 0; } }
        public int ClientHeight { get { return 0; } }
        public int ScrollHeight { get { return 0; } }
        public int ScrollWidth { get { return 0; } }
        public int ScrollLeft { get { return 0; } set { } }
        public int ScrollTop { get { return 0; } set { } }
        public int OffsetHeight { get { return 0; } }
        public int OffsetWidth { get { return 0; } }
        public int OffsetLeft { get { return 0; } }
        public int OffsetTop { get { return 0; } }
        public IElement OffsetParent { get { return null; } }
        public string InnerText { get { return null; } set { } }
        public string InnerHTML { get { return null; } set { } }
        public string OuterText { get { return null; } set { } }
        public string Style { get { return null; } set { } }
        public int TabIndex { get { return 0; } set { } }
        public string TagName { get { return null; } }
        public bool Disabled { get { return false; } set { } }
        public Stream ContentStream { get { return null; } }
        public IElement AppendChild(IElement child) { return null; }
        public void Blur() { }
        public void Focus() { }
        public bool HasAttribute(string name) { return false; }
        public string GetAttribute(string name) { return null; }
        public void ScrollIntoView(bool alignWithTop) { }
        public void SetAttribute(string name, string value) { }
        public event NodeEventHandler Click;
        public event NodeEventHandler DoubleClick;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseOver;
        public event NodeEventHandler MouseUp;
        public event NodeEventHandler OnFocus;
        public event NodeEventHandler OnBlur;
        public IAttributeCollection Attributes { get { return null; } }
        public INodeList ChildNodes { get { return null; } }
        public INode FirstChild { get { return null; } }
        public INode LastChild { get { return null; } }
        public string LocalName { get { return null; } }
        public INode Next { get { return null; } }
        public IDocument Owner { get { return null; } }
        public INode Parent { get { return null; } }
        public INode Previous { get { return null; } }
        public NodeType Type { get { return 0; } }
        public string Value { get { return null; } set { } }
        public IntPtr AccessibleObject { get { return IntPtr.Zero; } }
        public INode InsertBefore(INode newChild, INode refChild) { return null; }
        public INode ReplaceChild(INode newChild, INode oldChild) { return null; }
        public INode RemoveChild(INode child) { return null; }
        public INode AppendChild(INode child) { return null; }
        public void FireEvent(string eventName) { }
        public void AttachEventHandler(string eventName, EventHandler handler) { }
        public void DetachEventHandler(string eventName, EventHandler handler) { }
        public void AttachEventHandler(string eventName, Delegate handler) { }
        public void DetachEventHandler(string eventName, Delegate handler) { }
    }
}
