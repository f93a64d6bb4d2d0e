/*
 * Plain data for the newspaper: one article with its text, source and image fields plus month,
 * category and picture numbers, and a monthly edition holding its article list.
 */
using System.Collections.Generic;

namespace DralaRo
{
    /// <summary>新聞の記事一件。</summary>
    public sealed class InnArticle
    {
        public string id, key, title, lead, body, label, source, sourceUrl, image;
        public int month, category, picture; public bool historical;
    }
    /// <summary>月号とその記事。</summary>
    public sealed class InnNewsEdition { public int month; public string date; public List<InnArticle> articles = new List<InnArticle>(); }
}
