// Stand-in for the outside textbase server, written for this project from the site's callers:
// parses and evaluates the query language the site writes (find, and/or/not, field lists,
// =, <, >, <=, >=, ct, value lists with /, wildcards *, ranges a:b, linked fields X@Y, today).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace TextbaseServer
{
    /// <summary>
    /// A parsed query; Matches tells whether a record of a textbase is selected by it
    /// </summary>
    public class Query
    {
        private class Token
        {
            public string Text;
            public bool Quoted;
            public bool Symbol;
            public bool SpaceBefore;
        }

        private class Condition
        {
            public string Relation;
            public string Value;
            public string ValueTo; // upper end of a range a:b, else null
        }

        private abstract class Node
        {
            public abstract bool Match(Textbase tb, XmlElement rec);
        }

        private class AllNode : Node
        {
            public override bool Match(Textbase tb, XmlElement rec)
            {
                return true;
            }
        }

        private class BoolNode : Node
        {
            public string Op;
            public Node Left;
            public Node Right;

            public override bool Match(Textbase tb, XmlElement rec)
            {
                switch (Op)
                {
                    case "or":
                        return Left.Match(tb, rec) || Right.Match(tb, rec);
                    case "and":
                        return Left.Match(tb, rec) && Right.Match(tb, rec);
                    default: // "not": A not B
                        return Left.Match(tb, rec) && !Right.Match(tb, rec);
                }
            }
        }

        private class TermNode : Node
        {
            public List<string> Fields = new List<string>();
            public List<Condition> Conditions = new List<Condition>();

            public override bool Match(Textbase tb, XmlElement rec)
            {
                List<string> entries = new List<string>();
                foreach (string field in Fields)
                    entries.AddRange(Store.Entries(tb, rec, field));

                foreach (Condition c in Conditions)
                {
                    if (c.Relation == "ct" && c.ValueTo == null)
                    {
                        if (Contains(string.Join(" ", entries.ToArray()), c.Value))
                            return true;
                        continue;
                    }
                    foreach (string entry in entries)
                    {
                        if (entry.Trim() != "" && Satisfies(entry.Trim(), c))
                            return true;
                    }
                }
                return false;
            }
        }

        private static readonly string[] Keywords = { "find", "findall", "and", "or", "not", "ct" };

        private List<Token> tokens;
        private int pos;
        private Node root;

        /// <summary>
        /// Parse a query string; throws an exception with a readable message on a syntax error
        /// </summary>
        public Query(string text)
        {
            tokens = Tokenize(text ?? "");
            pos = 0;
            if (IsKeyword("find"))
                pos++;
            if (pos >= tokens.Count)
                throw new Exception("Syntax error: empty query");
            root = ParseOr();
            if (pos < tokens.Count)
                throw new Exception("Syntax error in query near '" + tokens[pos].Text + "'");
        }

        public bool Matches(Textbase tb, XmlElement rec)
        {
            return root.Match(tb, rec);
        }

        #region parser

        private static List<Token> Tokenize(string s)
        {
            List<Token> list = new List<Token>();
            int i = 0;
            bool space = true;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                {
                    space = true;
                    i++;
                    continue;
                }
                Token t = new Token();
                t.SpaceBefore = space;
                space = false;
                if (c == '\'' || c == '"')
                {
                    // an unterminated quote runs to the end of the query
                    int end = s.IndexOf(c, i + 1);
                    if (end < 0)
                        end = s.Length;
                    t.Text = s.Substring(i + 1, end - i - 1);
                    t.Quoted = true;
                    i = end + 1;
                }
                else if ((c == '<' || c == '>') && i + 1 < s.Length && (s[i + 1] == '=' || (c == '<' && s[i + 1] == '>')))
                {
                    t.Text = s.Substring(i, 2);
                    t.Symbol = true;
                    i += 2;
                }
                else if ("()/=<>:@".IndexOf(c) >= 0)
                {
                    t.Text = c.ToString();
                    t.Symbol = true;
                    i++;
                }
                else
                {
                    int start = i;
                    while (i < s.Length && !char.IsWhiteSpace(s[i]) && "()/=<>:@".IndexOf(s[i]) < 0)
                        i++;
                    t.Text = s.Substring(start, i - start);
                }
                list.Add(t);
            }
            return list;
        }

        private bool IsKeyword(string word)
        {
            return pos < tokens.Count && !tokens[pos].Quoted && !tokens[pos].Symbol
                && string.Equals(tokens[pos].Text, word, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsAnyKeyword()
        {
            foreach (string k in Keywords)
            {
                if (IsKeyword(k))
                    return true;
            }
            return false;
        }

        private bool IsSymbol(string sym)
        {
            return pos < tokens.Count && tokens[pos].Symbol && tokens[pos].Text == sym;
        }

        private bool IsRelation()
        {
            return IsKeyword("ct") || IsSymbol("=") || IsSymbol("<") || IsSymbol(">")
                || IsSymbol("<=") || IsSymbol(">=") || IsSymbol("<>");
        }

        private Node ParseOr()
        {
            Node left = ParseAnd();
            while (IsKeyword("or"))
            {
                pos++;
                left = new BoolNode { Op = "or", Left = left, Right = ParseAnd() };
            }
            return left;
        }

        private Node ParseAnd()
        {
            Node left = ParsePrimary();
            while (IsKeyword("and") || IsKeyword("not"))
            {
                string op = tokens[pos].Text.ToLowerInvariant();
                pos++;
                left = new BoolNode { Op = op, Left = left, Right = ParsePrimary() };
            }
            return left;
        }

        private Node ParsePrimary()
        {
            if (pos >= tokens.Count)
                throw new Exception("Syntax error: unexpected end of query");
            if (IsKeyword("find"))
                pos++;
            if (IsKeyword("findall"))
            {
                pos++;
                return new AllNode();
            }
            if (IsKeyword("not"))
            {
                pos++;
                return new BoolNode { Op = "not", Left = new AllNode(), Right = ParsePrimary() };
            }
            if (IsSymbol("("))
            {
                // either a parenthesized field list, as in (('A'/ 'B') ct x), or a sub-expression
                int start = pos;
                try
                {
                    pos++;
                    TermNode term = new TermNode();
                    ParseFields(term);
                    if (IsSymbol(")"))
                    {
                        pos++;
                        if (IsRelation())
                        {
                            ParseConditions(term);
                            return term;
                        }
                    }
                }
                catch (Exception)
                {
                }
                pos = start + 1;
                Node inner = ParseOr();
                if (!IsSymbol(")"))
                    throw new Exception("Syntax error: missing )");
                pos++;
                return inner;
            }
            TermNode node = new TermNode();
            ParseFields(node);
            ParseConditions(node);
            return node;
        }

        private void ParseFields(TermNode term)
        {
            while (true)
            {
                if (pos >= tokens.Count || tokens[pos].Symbol || IsAnyKeyword())
                    throw new Exception("Syntax error: field name expected");
                string field = tokens[pos++].Text;
                if (IsSymbol("@"))
                {
                    // linked field: X@Y is field X of the record that link field Y points to
                    pos++;
                    if (pos >= tokens.Count || tokens[pos].Symbol)
                        throw new Exception("Syntax error: link field expected after @");
                    field += "." + tokens[pos++].Text;
                }
                term.Fields.Add(field);
                if (!IsSymbol("/"))
                    return;
                pos++;
            }
        }

        private void ParseConditions(TermNode term)
        {
            if (!IsRelation())
                throw new Exception("Syntax error: relation expected after field name");
            string relation = tokens[pos++].Text.ToLowerInvariant();
            while (true)
            {
                Condition c = new Condition();
                c.Relation = relation;
                c.Value = ParseValue(relation == "ct");
                if (relation != "ct" && IsSymbol(":"))
                {
                    pos++;
                    c.ValueTo = ParseValue(false);
                }
                // a from:to value is a range whatever the relation, as the calendar's Range writes it
                Match range = Regex.Match(c.Value, "^(\"[^\"]*\"|[^\":]+)\\s*:\\s*(\"[^\"]*\"|[^\":]+)$");
                if (relation == "ct" && range.Success)
                {
                    c.Value = range.Groups[1].Value.Trim().Trim('"');
                    c.ValueTo = range.Groups[2].Value.Trim().Trim('"');
                }
                term.Conditions.Add(c);
                if (!IsSymbol("/"))
                    return;
                pos++;
                if (IsRelation())
                    relation = tokens[pos++].Text.ToLowerInvariant();
            }
        }

        private string ParseValue(bool contains)
        {
            if (!contains && pos < tokens.Count && tokens[pos].Quoted)
                return tokens[pos++].Text;
            // unquoted values may run over several words: = Smith J
            StringBuilder sb = new StringBuilder();
            while (pos < tokens.Count)
            {
                Token t = tokens[pos];
                if (t.Symbol && t.Text != "@" && !(contains && t.Text == ":"))
                    break;
                if (IsAnyKeyword())
                    break;
                if (t.Quoted && !contains)
                    break;
                if (sb.Length > 0 && t.SpaceBefore)
                    sb.Append(' ');
                sb.Append(t.Quoted ? "\"" + t.Text + "\"" : t.Text);
                pos++;
            }
            if (sb.Length == 0)
                throw new Exception("Syntax error: value expected");
            return sb.ToString();
        }

        #endregion

        #region evaluation

        private static bool Satisfies(string entry, Condition c)
        {
            if (c.ValueTo != null)
                return Compare(entry, c.Value) >= 0 && Compare(entry, c.ValueTo) <= 0;
            switch (c.Relation)
            {
                case "=":
                    if (c.Value.Trim() == "*")
                        return true;
                    if (c.Value.IndexOf('*') >= 0)
                        return Regex.IsMatch(entry, "^" + Regex.Escape(c.Value.Trim()).Replace("\\*", ".*") + "$",
                            RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    return Compare(entry, c.Value) == 0;
                case "<":
                    return Compare(entry, c.Value) < 0;
                case ">":
                    return Compare(entry, c.Value) > 0;
                case "<=":
                    return Compare(entry, c.Value) <= 0;
                case ">=":
                    return Compare(entry, c.Value) >= 0;
                default: // "<>"
                    return Compare(entry, c.Value) != 0;
            }
        }

        /// <summary>
        /// Compare two values as numbers if both are numbers, as dates if both are dates,
        /// else as text ignoring case
        /// </summary>
        public static int Compare(string a, string b)
        {
            a = (a ?? "").Trim();
            b = (b ?? "").Trim();
            if (string.Equals(b, "today", StringComparison.OrdinalIgnoreCase))
                b = Store.Today(); // the date keyword of a search, as in "LoanDateDue < today"
            double da, db;
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out da)
                && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out db))
                return da.CompareTo(db);
            DateTime ta, tb;
            if (DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out ta)
                && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out tb))
                return ta.CompareTo(tb);
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Word search for ct: words and "phrases" must all occur (space or &amp; between them),
        /// words after ! must not; * truncates a word; proximity operators (p3, w2) count as and, but only
        /// between two terms (P1003 alone is a word); a from:to value is a range (ParseConditions)
        /// </summary>
        private static bool Contains(string text, string search)
        {
            List<string> words = Words(text);
            bool negate = false;
            MatchCollection terms = Regex.Matches(search, "\"[^\"]*\"|!|&|[^\\s&!\"]+");
            for (int i = 0; i < terms.Count; i++)
            {
                string term = terms[i].Value;
                if (term == "&" || term == ":" || (Regex.IsMatch(term, "^[pPwW][0-9]+$") && i > 0 && i < terms.Count - 1))
                    continue;
                if (term == "!" || term == "-")
                {
                    negate = true;
                    continue;
                }
                if (term.StartsWith("-") && term.Length > 1)
                {
                    negate = true;
                    term = term.Substring(1);
                }
                List<string> phrase = Words(term.Trim('"'));
                if (phrase.Count == 0 && term.Trim('"').IndexOf('*') < 0)
                    continue;
                if (phrase.Count == 0)
                    phrase.Add("*");
                if (HasPhrase(words, phrase, term) == negate)
                    return false;
                negate = false;
            }
            return true;
        }

        private static List<string> Words(string text)
        {
            List<string> list = new List<string>();
            foreach (Match m in Regex.Matches(text.ToLowerInvariant(), "[\\w*]+"))
                list.Add(m.Value);
            return list;
        }

        private static bool HasPhrase(List<string> words, List<string> phrase, string term)
        {
            for (int i = 0; i + phrase.Count <= words.Count; i++)
            {
                bool all = true;
                for (int j = 0; j < phrase.Count && all; j++)
                {
                    string p = phrase[j];
                    if (p.IndexOf('*') >= 0)
                        all = Regex.IsMatch(words[i + j], "^" + Regex.Escape(p).Replace("\\*", ".*") + "$");
                    else
                        all = words[i + j] == p;
                }
                if (all)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
