/*
 * Plain data holders for emoji: one emoji's character, name and code point, and an indexed group
 * of them.
 */
using System.Collections.Generic;

namespace ChatAppWpf
{
    public class NewEmojis
    {
        public string character { get; set; }
        public string unicodeName { get; set; }
        public string codePoint { get; set; }
    }

    public class EmojiSubList
    {
        public int Index { get; set; }

        public List<NewEmojis> Emojis { get; set; }
    }
}
