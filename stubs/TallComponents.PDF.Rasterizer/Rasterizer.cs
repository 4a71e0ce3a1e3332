// Stand-in for the PDF rasterizer (TallComponents.PDF.Rasterizer), which the package registry does
// not serve here and which is a renderer: only the members the program calls. It reads the page
// count and page sizes of a PDF and converts each page to a blank WPF FixedPage of that size.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Markup;
using TallComponents.PDF.Rasterizer.Configuration;
using TallComponents.PDF.Rasterizer.Diagnostics;

namespace TallComponents.PDF.Rasterizer
{
  public class Document
  {
    private static readonly Regex PageObject = new Regex(@"/Type\s*/Page(?!s)[\s\S]*?(?:/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)|endobj)");

    public Document(Stream stream)
    {
      Pages = new PageCollection();
      string text;
      using (MemoryStream copy = new MemoryStream()) {
        stream.CopyTo(copy);
        text = Encoding.GetEncoding("ISO-8859-1").GetString(copy.ToArray());
      }
      foreach (Match page in PageObject.Matches(text)) {
        // A page object without its own MediaBox gets 612 by 792 points in this stub. The library,
        // like the PDF format, instead takes a MediaBox inherited from the parent Pages node.
        if (page.Groups[1].Success)
          Pages.Add(new Page(Number(page.Groups[3]) - Number(page.Groups[1]), Number(page.Groups[4]) - Number(page.Groups[2])));
        else
          Pages.Add(new Page(612, 792));
      }
    }

    public PageCollection Pages { get; private set; }

    public FixedDocument ConvertToWpf(RenderSettings settings, ConvertToWpfOptions options, int startIndex, int endIndex, Summary summary)
    {
      FixedDocument document = new FixedDocument();
      for (int i = startIndex; i < endIndex && i < Pages.Count; i++) {
        PageContent content = new PageContent();
        ((IAddChild)content).AddChild(Pages[i].ConvertToWpf(settings, options, summary));
        document.Pages.Add(content);
      }
      return document;
    }

    private static double Number(Group group)
    {
      return double.Parse(group.Value, CultureInfo.InvariantCulture);
    }
  }

  public class PageCollection : List<Page>
  {
  }

  public class Page
  {
    internal Page(double width, double height)
    {
      Width = width;
      Height = height;
    }

    public double Width { get; private set; }
    public double Height { get; private set; }

    public System.Windows.Documents.FixedPage ConvertToWpf(RenderSettings settings, ConvertToWpfOptions options, Summary summary)
    {
      return new System.Windows.Documents.FixedPage { Width = Width, Height = Height };
    }
  }
}

namespace TallComponents.PDF.Rasterizer.Configuration
{
  public class RenderSettings
  {
    public RenderSettings()
    {
      TextSettings = new TextRenderSettings();
    }

    public TextRenderSettings TextSettings { get; private set; }
  }

  public class TextRenderSettings
  {
    /// <summary>
    /// This stub never raises ResolveFont. The library raises it when a page's font has to be
    /// resolved while rendering.
    /// </summary>
    public event TallComponents.PDF.Rasterizer.Fonts.ResolveFontEventHandler ResolveFont;
  }

  public class ConvertToWpfOptions
  {
    public bool ConvertToImages { get; set; }
  }
}

namespace TallComponents.PDF.Rasterizer.Diagnostics
{
  public class Summary
  {
  }
}

namespace TallComponents.PDF.Rasterizer.Fonts
{
  public delegate void ResolveFontEventHandler(TallComponents.PDF.Rasterizer.Configuration.TextRenderSettings sender, ResolveFontEventArgs args);

  public enum FontLocation
  {
    Custom,
    System,
    Embedded
  }

  public class ResolveFontEventArgs : EventArgs
  {
    public string PdfFontName { get; set; }
    public string SystemFontName { get; set; }
    public string FontPath { get; set; }
    public FontLocation FontLocation { get; set; }
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public bool Embedded { get; set; }
  }
}
