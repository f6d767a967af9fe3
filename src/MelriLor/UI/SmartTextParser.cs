using System;
using System.Collections.Generic;

namespace MelriLor.UI
{
    /// <summary>
    /// Reads b, i, s and c in any mode, but img, lt and gt only as self-closing. Returns nothing
    /// when nesting is unbalanced.
    /// </summary>
    public static class SmartTextParser
    {
        public enum TagType
        {
            Bold,
            Italic,
            Scale,
            Color,
            Image,
            LessThan,//For parsing mathematical formulas
            GreaterThan,//For parsing mathematical formulas    
        }

        public enum TagMode
        {
            Opening,
            Closing,
            SelfClosing,
        }

        public struct Tag
        {
            public TagType Type;
            public TagMode Mode;

            public int TagStart; //Start of tag '<'
            public int AttributeStart; //Start of attributes (after the tag "b" for  <b>)
            public int ContentStart; //Start of content (point where it has finished reading attributes)

            public override string ToString()
            {
                return string.Format("[Tag type={0} mode={1} tagStart={2} attributeStart={3} contentStart={4}]", Type, Mode, TagStart, AttributeStart, ContentStart);
            }
        }

        /// <summary>
        /// Ordered like TagType; ProcessStyleTag indexes this array with the enum value.
        /// </summary>
        public static readonly string[] TagString = { "b", "i", "s", "c", "img", "lt", "gt" };
        public static readonly char[] Delimiter = { ' ', '/', '>', '=', '\n', '\r', '\t' };

        /// <summary>
        /// Shared static scratch state, so Parse must not run on two threads at once.
        /// </summary>
        private static Stack<TagType> s_tagNestingStackCache = new Stack<TagType>();
        private static Tag s_tagCache;

        /// <summary>
        /// start must point just past the tag name, as AttributeStart does; &lt;c=red&gt; yields
        /// "red".
        /// </summary>
        public static string GetAttributeValue(string text, int start)
        {
            //If it's not an attr (doesn't start with =) stop.
            if (text[start] != '=')
            {
                return string.Empty;
            }

            //Start reading the attribute
            int attrStart = start + 1;

            int attrEnd = text.IndexOfAny(SmartTextParser.Delimiter, attrStart);

            return text.Substring(attrStart, attrEnd - attrStart);
        }

        private static bool SubStrMatch(string text, int offset, int length, string comparer)
        {
            // Only length characters are compared, so without the length check the name "i" would
            // match "img".
            return length == comparer.Length && string.Compare(text, offset, comparer, 0, length) == 0;
        }

        private static bool ProcessStyleTag(TagType tagType, string text, int start, int count, TagMode mode, int tagStart, int contentStart)
        {
            if (SubStrMatch(text, start, count, TagString[(int)tagType]))
            {
                s_tagCache.Type = tagType;
                s_tagCache.Mode = mode;
                s_tagCache.TagStart = tagStart;
                // For <c=red> at 0, AttributeStart is 2 (the '=') and ContentStart is 7.
                s_tagCache.AttributeStart = start + TagString[(int)tagType].Length;
                s_tagCache.ContentStart = contentStart;
                return true;
            }

            return false;
        }

        private static bool ParseTag(string text, ref int curr, List<Tag> result)
        {
            //Technically want to read the next '<';
            int tagStart = text.IndexOf('<', curr);
            if (tagStart == -1)
            {
                //No tags?
                return false;
            }

            int start = tagStart;
            start++; //Move start onto the next char as it can't be a <

            int end = text.IndexOf('>', start);
            if (end == -1)
            {
                //Invalid tag. Tags always end with '>'
                return false;
            }

            var mode = TagMode.Opening;
            // The trailing slash is tested first, so <b/> parses as a self-closing bold.
            if (text[end - 1] == '/')
            {
                //Self-closing tag: <img/>
                mode = TagMode.SelfClosing;
            }
            else if (text[start] == '/')
            {
                //End tag: </bold>
                mode = TagMode.Closing;
                // Skip the slash so the name starts at its first letter.
                start++;
            }

            //Content begins at '>' + 1 (could then have a following tag or be content)
            end++;

            // The name ends at the first delimiter, e.g. '=' in <c=red> or '>' in <b>.
            int tagNameEnd = text.IndexOfAny(Delimiter, start);
            int count = tagNameEnd - start;//Substring to parse

            // Image, lt and gt count only in the self-closing form; <img> without a slash is
            // treated as text.
            if (ProcessStyleTag(TagType.Bold, text, start, count, mode, tagStart, end)
                || ProcessStyleTag(TagType.Italic, text, start, count, mode, tagStart, end)
                || ProcessStyleTag(TagType.Scale, text, start, count, mode, tagStart, end)
                || ProcessStyleTag(TagType.Color, text, start, count, mode, tagStart, end)
                || (mode == TagMode.SelfClosing
                    && (ProcessStyleTag(TagType.Image, text, start, count, TagMode.SelfClosing, tagStart, end)
                    || ProcessStyleTag(TagType.LessThan, text, start, count, TagMode.SelfClosing, tagStart, end)
                    || ProcessStyleTag(TagType.GreaterThan, text, start, count, TagMode.SelfClosing, tagStart, end))
                    )
                )
            {
                result.Add(s_tagCache);
            }
            else
            {
                //Skip over, instead of aborting, because sometimes a tag isn't actually an error. Eg: x<2
                curr = start;
                // curr was set just past the '<' (and any '/'), so x<2 resumes scanning at '2'.
                return true;
            }

            curr = end;
            return true;
        }

        public static void Parse(string text, List<Tag> result)
        {
            result.Clear();

            int length = text.Length;
            int curr = 0;

            while (curr < length)
            {
                // Stops at the first '<' with no later '>'; tags found before it are kept.
                if (!ParseTag(text, ref curr, result))
                {
                    break;
                }
            }

            int count = result.Count;
            if (count == 0)
            {
                return;
            }

            s_tagNestingStackCache.Clear();

            for (int i = 0; i < count; i++)
            {
                var tag = result[i];
                if (tag.Mode == TagMode.Opening)
                {
                    //Tags always use stack-based nesting
                    // <b><i>Text</i></b> is ok. <b><i></b></i> is not ok.
                    s_tagNestingStackCache.Push(tag.Type);
                }
                else if (tag.Mode == TagMode.Closing)
                {
                    // Self-closing tags never touch the stack. A closing tag must match the last
                    // unclosed opening tag.
                    if (s_tagNestingStackCache.Count == 0 || s_tagNestingStackCache.Pop() != tag.Type)
                    {
                        //Something went wrong. Just return nothing.
                        result.Clear();
                        return;
                    }
                }
            }

            //They should be completely stacked it
            if (s_tagNestingStackCache.Count > 0)
            {
                // Any opening tag left unclosed also empties the result.
                result.Clear();
                return;
            }
        }
    }
}
