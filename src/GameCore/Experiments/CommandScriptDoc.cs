/*
 * Parses a small command script into a tree of nodes and prints it back. Parse makes a root node,
 * and Reinit scans the text once, cutting it at the characters ; : , { } and at quotes. Each
 * nonempty piece is kept in one flat list as a node tagged with a nesting level. That list is then
 * linked into parents and children by level, and the code property walks the tree to rebuild
 * script text, which Test uses to check a parse, print, reparse round trip.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GameCore.Experiments
{
    public class TestCommand : Command<TestCommand>
    {
    }

    public class Command<T> where T : Command<T>, new()
    {
        /// <summary>
        /// Setting any of these flags to false sets the type to None, whatever the type was before.
        /// </summary>
        public bool isCommand
        {
            get => type == CommandNodeType.Command;
            set => type = value ? CommandNodeType.Command : CommandNodeType.None;
        }
        /// <summary>
        /// 文本
        /// </summary>
        public bool isPureText { get => type == CommandNodeType.Text; set => type = value ? CommandNodeType.Text : CommandNodeType.None; }
        /// <summary>
        /// 分组
        /// </summary>
        public bool isGroup { get => type == CommandNodeType.Group; set => type = value ? CommandNodeType.Group : CommandNodeType.None; }
        public CommandNodeType type { get; set; }
        public virtual bool hasChild => childCount > 0;
        public virtual int childCount => m_children?.Count ?? 0;
        /// <summary>
        /// 命令名
        /// </summary>
        public string name;
        public T parent;
        /// <summary>
        /// Stays null until the first AddChild, which is why childCount uses a null check.
        /// </summary>
        public List<T> m_children;
        /// <summary>
        /// 这部分号所在的层级
        /// </summary>
        private int splitLevel = 0;

        /// <summary>
        /// Commands print as name plus a colon, children in braces when they are commands or
        /// groups, and text children in quotes. Commas follow only non-group children that are not
        /// last. Example: the tree from "a:1,2;b" prints as "{a:1,2}b", and parsing that string
        /// gives the same tree again.
        /// </summary>
        public virtual string code
        {
            get
            {
                var sb = new StringBuilder();
                var count = childCount;
                if (!name.IsNullOrEmpty())
                {
                    sb.Append(name);
                }

                if (isCommand) sb.Append(":");
                for (int i = 0; i < count; i++)
                {
                    var node = m_children[i];
                    bool group = node.isCommand || node.isGroup;
                    if (group)
                    {
                        sb.Append("{");
                    }

                    bool isPureText = node.isPureText;
                    if (isPureText)
                    {
                        sb.Append("'");
                    }

                    sb.Append(node.code);

                    if (isPureText)
                    {
                        sb.Append("'");
                    }

                    if (group)
                    {
                        sb.Append("}");
                    }

                    if (!group && i < count - 1) sb.Append(",");
                }

                return sb.ToString();
            }
        }

        public virtual void AddChild(T cmd)
        {
            if (m_children == null) m_children = new List<T>();
            // The cast needs the runtime type to be T, as the self-referencing constraint intends.
            cmd.parent = this as T;
            m_children.Add(cmd);
        }

        #region static test

        internal static void Test()
        {
            var str =
                "AddThisAgedBuff:3;user.DrawCardOrCreate:1,{test1:22;test2:}";

            Util.Log("code:", str);
            var cmd = Parse(str);
            Util.Log("1", "\n" + cmd.ToDebugString());
            Util.Log("2", cmd.code);
            Util.Log("3", Parse(cmd.code).code);
            Util.Log("4", "\n" + Parse(cmd.code).ToDebugString());
        }

        #endregion

        #region Parse

        public static T Parse(string code)
        {
            var root = new T();
            root.Reinit(code);
            return root;
        }

        /// <summary>
        /// Returns the root's children, or a one-item list holding the root itself when the text
        /// produced no children.
        /// </summary>
        public static List<T> ParseMultiple(string code)
        {
            var root = Parse(code);
            if (root.childCount > 0) return root.m_children;
            var list = new List<T>();
            list.Add(root);
            return list;
        }

        /// <summary>
        /// Null or empty text leaves the node unchanged and skips PostInit.
        /// </summary>
        public virtual void Reinit(string code)
        {
            if (code.IsNullOrEmpty()) return;
            Reinit(this as T, code);
            PostInit();
        }

        protected virtual void PostInit()
        {
        }

        /// <summary>
        /// A colon ends a command name and opens one level deeper, a semicolon or closing brace
        /// returns one level up, an opening brace goes one level down, and a comma only ends the
        /// current piece.
        /// </summary>
        private static void Reinit(T root, string code)
        {
            if (code.IsNullOrEmpty()) return;

            //拆分成每层
            var lastIndex = 0;
            var inString = false;
            //当前层级
            var level = -1;
            List<T> all = null;
            for (int i = 0; i < code.Length; i++)
            {
                var c = code[i];
                // Both the opening and the closing quote end the current piece, so quoted text
                // becomes one text node without its quotes, and delimiters inside it are ignored.
                if (c == '\'')
                {
                    Split(ref all, code, ref level, ref lastIndex, i);
                    inString = !inString;
                }

                if (inString)
                {
                    continue;
                }

                switch (c)
                {
                    case ';':
                        Split(ref all, code, ref level, ref lastIndex, i);
                        level--;
                        break;
                    case ':':
                        Split(ref all, code, ref level, ref lastIndex, i, CommandNodeType.Command);
                        level++;
                        break;
                    case ',':
                        Split(ref all, code, ref level, ref lastIndex, i);
                        break;
                    case '{':
                        Split(ref all, code, ref level, ref lastIndex, i);
                        level++;
                        break;
                    case '}':
                        Split(ref all, code, ref level, ref lastIndex, i);
                        level--;
                        break;
                }
            }

            // Text after the last delimiter becomes the final node; when no delimiter appeared at
            // all, lastIndex is still 0 and the root is handled as plain text below.
            if (lastIndex > 0)
                Split(ref all, code, ref level, ref lastIndex, code.Length);

            // Also reached when delimiters exist but every piece between them is empty, as in
            // "{}", in which case the whole string becomes the root's name.
            if (all == null)
            {
                //文本
                root.name = code;
                root.isPureText = true;
                root.m_children = null;
            }
            else
            {
                // Each node attaches to the nearest earlier node whose level is one lower. For
                // "a:1,2;b" the levels are root -1, a 0, 1 1, 2 1, b 0, so a and b go under the
                // root and 1 and 2 go under a.
                root.m_children = null;
                root.splitLevel = -1;
                all.Insert(0, root);

                Util.Log("tree:", "\n" + all.Select(x => x.splitTextForDebug).JoinStrings("\n"));
                for (int i = 0; i < all.Count; i++)
                {
                    var current = all[i];
                    //添加到子级
                    for (var j = i - 1; j >= 0; j--)
                    {
                        var p = all[j];
                        if (p.splitLevel == current.splitLevel - 1)
                        {
                            p.AddChild(current);
                            break;
                        }
                    }
                }

                //去掉分组
                for (var index = 0; index < all.Count; index++)
                {
                    // Group nodes with no child or one child are replaced in their parent by those
                    // children.
                    var node = all[index];
                    if (node.isGroup && node.childCount <= 1)
                    {
                        Ungroup(node);
                    }
                }
            }
        }

        /// <summary>
        /// The children are spliced in at the group's old index, so their order among the siblings
        /// is kept; a node without a parent is left alone.
        /// </summary>
        static void Ungroup(T node)
        {
            var parent = node.parent;
            if (parent == null) return;
            var index = parent.m_children.FindIndex(x => x == node);
            parent.m_children.RemoveAt(index);
            parent.m_children.InsertRange(index, node.m_children);
        }

        string splitTextForDebug => $"{splitLevel} {(splitLevel <= 0 ? "" : new string('|', splitLevel))}" + ToDebugStringNoChildren();

        static T Split(ref List<T> all, string code, ref int level, ref int lastIndex, int index,
            CommandNodeType? type = null)
        {
            // Takes the text between the previous delimiter and this one and moves lastIndex past
            // the delimiter, so nothing is cut twice.
            var binding = SubStringByIndex(code, lastIndex, index - 1);
            lastIndex = index + 1;
            if (binding.IsNullOrEmpty())
            {
                return null;
            }

            return Insert(ref all, all?.Count ?? 0, ref level, binding, type ?? CommandNodeType.Text);
        }

        /// <summary>
        /// Because level is passed by reference, raising it to 0 here also changes the scanner's
        /// level; the first piece found at -1 sets the current level to 0.
        /// </summary>
        static T Insert(ref List<T> all, int index, ref int level, string name, CommandNodeType type)
        {
            //最低不能小于0 不然会报错
            if (level < 0) level = 0;
            var instance = new T();
            instance.splitLevel = level;
            instance.name = name;
            instance.type = type;
            if (all == null) all = new List<T>();
            all.Insert(index, instance);
            return instance;
        }

        static T GetLast(List<T> list)
        {
            return list.Count <= 0 ? null : list[list.Count - 1];
        }

        static string SubStringByIndex(string str, int start, int end)
        {
            return str.TrySubStringByIndex(start, end);
        }

        #endregion

        #region override

        public override string ToString()
        {
            return code;
        }


        #endregion

        #region Debug

        public string ToDebugString()
        {
            return ToDebugStrings(this as T, 0).ToArray().JoinStrings("\n");
        }

        static IEnumerable<string> ToDebugStrings(T node, int level)
        {
            var indent = new string(' ', (level) * 2);
            // Each line starts with the node's index path, then two spaces of indent per depth.
            yield return $"{node.GetIndexPath()} {indent}{node.ToDebugStringNoChildren()}";
            level++;
            if (node.m_children == null) yield break;
            foreach (var x in node.m_children)
            {
                foreach (var line in ToDebugStrings(x, level))
                {
                    yield return line;
                }
            }
        }

        protected virtual string ToDebugStringNoChildren()
        {
            if (isCommand) return (AddColorTag(name, "blue"));
            if (isGroup) return (AddColorTag("[G]", "green"));
            return (name);
        }

        static string AddColorTag(string text, string colorCode) => $"<color={colorCode}>{text}</color>";

        protected string GetIndexPath()
        {
            return EnumIndices(this as T).Select(x => x.ToString()).JoinStrings("/");
        }

        /// <summary>
        /// Yields indices from the root down, with the root as 0, so a second child of the root's
        /// first child reads "0/0/1".
        /// </summary>
        protected static IEnumerable<int> EnumIndices(T node)
        {
            var index = node.parent?.m_children.FindIndex(x => x == node) ?? 0;
            if (node.parent != null)
            {
                foreach (var parentIndex in EnumIndices(node.parent))
                {
                    yield return parentIndex;
                }
            }

            yield return index;
        }

        #endregion

        private enum SplitType
        {
            Default,
            CommandName,
        }
    }
}
