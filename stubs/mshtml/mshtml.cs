// Stand-in for the Microsoft.mshtml interop assembly, Internet Explorer's DOM, which no package
// serves off Windows. It declares only the types and members that the renderer uses, so that the
// renderer builds here. Nothing in the project creates these objects: the browser does.
using System.Collections;

namespace mshtml
{
    public interface IHTMLDOMNode
    {
        IHTMLDOMNode appendChild(IHTMLDOMNode newChild);
    }

    public interface IHTMLElement
    {
        string innerText { get; set; }
        string innerHTML { get; set; }
        IHTMLElement parentElement { get; }
        IHTMLElementCollection getElementsByTagName(string name);
    }

    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface HTMLDocument
    {
        IHTMLElement body { get; }
        IHTMLElement documentElement { get; }
        IHTMLElement createElement(string eTag);
    }

    public interface HTMLBodyClass : IHTMLElement
    {
    }

    public interface HTMLTableRowClass : IHTMLElement, IHTMLDOMNode
    {
        IHTMLElementCollection cells { get; }
    }

    public interface HTMLTableCellClass : IHTMLElement, IHTMLDOMNode
    {
    }

    public interface HTMLTableSectionClass : IHTMLElement, IHTMLDOMNode
    {
    }

    public interface HTMLTable
    {
    }

    public interface HTMLTableRow
    {
    }

    public interface DispHTMLTable : IHTMLDOMNode
    {
    }

    public interface DispHTMLTableRow : IHTMLDOMNode
    {
    }
}
