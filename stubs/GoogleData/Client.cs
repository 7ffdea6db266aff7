// Stand-in for the Google Data API client's Atom types (Google.GData.Client): the entry, feed and
// query shapes that Google's calendar service speaks, with only the members the program calls.
using System;
using System.Collections.Generic;

namespace Google.GData.Client
{
    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public class AtomContent
    {
        public string Content { get; set; }
    }

    public class AtomId
    {
        public AtomId(string uri)
        {
            AbsoluteUri = uri;
        }

        public string AbsoluteUri { get; private set; }
    }

    public class AtomEntry
    {
        public AtomTextConstruct Title { get; } = new AtomTextConstruct();
        public AtomContent Content { get; } = new AtomContent();
        public AtomId Id { get; set; }
    }

    public class AtomFeed
    {
        public List<AtomEntry> Entries { get; } = new List<AtomEntry>();
    }

    /// <summary>A query is the address of the feed it reads.</summary>
    public class FeedQuery
    {
        public FeedQuery()
        {
        }

        public FeedQuery(string uri)
        {
            Uri = new Uri(uri);
        }

        public Uri Uri { get; set; }
    }
}
