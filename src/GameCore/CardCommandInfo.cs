/*
 * Holds the text and code of a chant entry used on skill cards, and turns its description template
 * into display text. Each {…} placeholder in the template is parsed as a Command. The command's
 * name picks a built-in formatter (card name, character name, yellow text, optional text, quote,
 * remap quote); any other name is treated as a numbered argument from the caller's CardCommand
 * list. Argument text goes through TryRemoveBrackets and then TryAddBrackets, which use
 * IsReturnNumber to ask CardCommandRunner what type a command returns. Callers that pass a list
 * get back the cards the text refers to, including synthetic cards built for quotes and remap
 * code.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// 使用在技能卡身上的詠唱詞條
    /// </summary>
    public class CardCommandInfo : ObjInfo
    {
        /// <summary>
        /// 描述
        /// </summary>
        public string description;
        /// <summary>
        /// 由其他卡片引用時使用的描述
        /// </summary>
        public string quoteDescription;
        /// <summary>
        /// 效果程式碼
        /// </summary>
        public string effectCode;
        /// <summary>
        /// 用於反制卡的重塑程式碼
        /// </summary>
        public string remapCode;

        /// <summary>
        /// Cache for effectCommand; it stays null until the property is first read.
        /// </summary>
        private CardEffectCommand m_effectCommand;
        /// <summary>
        /// 由 effectCode 解析得的效果
        /// </summary>
        public CardEffectCommand effectCommand
        {
            get
            {
                // Once a non-null command is cached, later changes to effectCode are not picked
                // up, while a null parse result is retried on every read.
                if (m_effectCommand == null)
                    m_effectCommand = Command<CardEffectCommand>.Parse(effectCode);
                return m_effectCommand;
            }
        }

        /// <summary>
        /// 由其他卡片引用時使用的描述且沒有任何需要被替換的參數
        /// </summary>
        public string GetDecoratedDescription(string rawDescription)
        {
            // Uses the given text instead of the description field and passes no arguments, so
            // every argument lookup finds nothing and no quoted cards are collected.
            return GetDecoratedDescription(rawDescription, null, null);
        }

        /// <summary>
        /// 由其他卡片引用時使用的描述
        /// </summary>
        public string GetDecoratedDescription(IList<CardCommand> args)
        {
            // With no list, quoted cards are not collected.
            return GetDecoratedDescription(args, null);
        }

        /// <summary>
        /// 由其他卡片引用時使用的描述
        /// </summary>
        public string GetDecoratedDescription(IList<CardCommand> args,List<CardInfo> resultQuotedCards)
        {
            // The template used here is the description field.
            return GetDecoratedDescription(description, args, resultQuotedCards);
        }

        /// <summary>
        /// 由其他卡片引用時使用的描述
        /// </summary>
        public string GetDecoratedDescription(string rawDescription,IList<CardCommand> args, List<CardInfo> resultQuotedCards)
        {
            string d = rawDescription;

            // A null template yields null rather than an empty string.
            if (d == null)
                return null;

            // Matches are found on the original text, but each replacement shifts the text after
            // it, and this running difference maps original indices into d. Example: replacing a
            // 3-character "{0}" at index 0 with "Fire" adds 1, so a match found at index 10 is
            // edited at index 11.
            int indexOffset = 0;

            // The pattern takes everything between a { and the next }, so placeholders cannot
            // nest, and group 1 is the whole inner text.
            foreach (Match match in decorateDescriptionRegex.Matches(d))
            {
                Group g = match.Groups[0];
                Group fullRefString = match.Groups[1];

                // The name of the parsed command chooses the formatter, and its children are that
                // formatter's arguments.
                Command cmd = Command.Parse(fullRefString.ToString());

                // If no case produces text this stays empty, so an unresolved placeholder is
                // simply deleted from the output.
                string replaceValue = "";
                bool handled = true;
                switch (cmd.name)
                {
                    case "cn":
                    case "CardIdToDisplayName":
                        // child0 is an argument index, and that argument's valueString is used as
                        // a card id.
                        string cardId = GetArg(args, cmd.child0)?.valueString;
                        if (!cardId.IsNullOrEmpty())
                        {
                            var card = Res.Cards.Get(cardId);
                            replaceValue = card?.displayName ?? "";
                            replaceValue = Util.AddRichTagYellow(replaceValue);
                            // Only cards that were found are reported as quoted.
                            if (card != null && resultQuotedCards != null)
                            {
                                resultQuotedCards.Add(card);
                            }
                        }
                        break;
                    case "cha":
                    case "CharacterIdToDisplayName":
                        var cha = GetArg(args, cmd.child0);
                        replaceValue = Res.Characters.Get(cha)?.displayName ?? "";
                        replaceValue = Util.AddRichTagYellow(replaceValue);
                        break;
                    case "yellow":
                    case "AddRichTagYellow":
                        // The text of the first child is wrapped in the yellow tags.
                        replaceValue = Util.AddRichTagYellow(cmd.child0);
                        break;
                    case "qteRmp":
                    case "QuoteRemapCode":
                        // Builds a throwaway card that carries this entry's remapCode with its
                        // argument tokens filled from args, so it can be listed beside the text;
                        // the visible text is child0 without styling.
                        if (resultQuotedCards != null)
                        {
                            var remapCard = new CardInfo()
                            {
                                id = $"remapCodeDescription_{this.id}",
                                displayName = cmd.child0,
                                code = this.remapCode,
                            };
                            CardCommand.ReplaceArgTokens(remapCard.command, args);
                            resultQuotedCards.Add(remapCard);
                        }
                        replaceValue = cmd.child0;
                        break;
                    case "optN":
                    case "opt":
                    case "optionalArg":
                        // opt includes child1 when the indexed argument exists, and optN includes
                        // it when the argument is missing; included text is decorated recursively
                        // with the same args and list.
                        var opt = GetArg(args, cmd.child0);
                        bool include = opt != null;
                        if(cmd.name == "optN")
                        {
                            include = !include;
                        }
                        if (include)
                        {
                            replaceValue = GetDecoratedDescription(cmd.child1, args, resultQuotedCards);
                        }
                        break;
                    case "qte":
                    case "Quote":
                        if (resultQuotedCards != null)
                        {
                            var info = new CardInfo();
                            info.displayName = cmd.child0;
                            info.uiUseSmallBackground = true;
                            info.description = quoteDescription;
                            // With a second child, the quoted text comes from the entry named by
                            // child1 instead of this entry's quoteDescription.
                            if (cmd.childCount == 2)
                            {
                                info.description = Res.CardCommands.Get(cmd.child1, true).quoteDescription;
                            }
                            // The id is built from the display name, so two quotes with the same
                            // name share one id.
                            info.id = $"Quote_{info.displayName}";
                            resultQuotedCards.Add(info);
                        }
                        replaceValue = cmd.child0;
                        replaceValue = Util.AddRichTagYellow(replaceValue);
                        break;
                    default:
                        handled = false;
                        break;
                }

                if (!handled)
                {
                    // Any other name is read as an argument index, so {1} takes the element at
                    // index 1 of args.
                    CardCommand arg = GetArg(args, cmd.name);
                    if (arg != null)
                    {
                        // Plain text values are shown in yellow; any other argument shows its own
                        // description with its brackets normalised.
                        if (arg.isPureText)
                        {
                            replaceValue = arg.valueString;
                            replaceValue = Util.AddRichTagYellow(replaceValue);
                        }
                        else
                        {
                            replaceValue = arg.description;

                            // The order matters because inner brackets are stripped first, which
                            // leaves the pair added next as the only one.
                            replaceValue = TryRemoveBrackets(replaceValue, arg);
                            replaceValue = TryAddBrackets(replaceValue, arg);
                        }
                    }
                }

                int index = g.Index + indexOffset;
                indexOffset += replaceValue.Length - g.Length;
                // Removing and then inserting at the shifted index splices replaceValue in place
                // of the whole {…} match.
                d = d.Remove(index, g.Length);
                d = d.Insert(index, replaceValue);
            }

            return d;
        }

        private static CardCommand GetArg(IList<CardCommand> args,string argIndexString)
        {
            // A null args list gives null.
            int argIndex = CodeUtility.TryParseInt(argIndexString);
            return args?.Elem(argIndex);
        }

        private static Regex decorateDescriptionRegex = new Regex(@"{(([^}:]*):?([^}]*))}", RegexOptions.Compiled);

        /// <summary>
        /// 嘗試從描述文字中移除不需要的括號，包含以下兩種條件：
        /// 1.格式化後的描述文字內原先已經擁有括號
        /// 2.被引用的卡片 CardCommand 1.是一個不會修改狀態的文字 2.會返回數值
        /// </summary>
        private static string TryRemoveBrackets(string v,CardCommand arg)
        {
            // Each innermost [x] becomes silver-tagged x, so square brackets from nested
            // descriptions do not pile up.
            v = v.RegexReplace(@"\[([^\[\]]*)\]", Util.AddRichTagSilver("$1"));
            if (IsReturnNumber(arg))
            {
                // This removes every parenthesis in the text, not only an outer pair. Example:
                // "(a+b)*2" becomes "a+b*2", and TryAddBrackets then wraps it as "(a+b*2)".
                v = RemoveBrackets(v, "(", ")");
            }
            return v;
        }

        private static string RemoveBrackets(string v, string leftBracket, string rightBracket)
        {
            return v.Replace(leftBracket, "").Replace(rightBracket, "");
        }

        /// <summary>
        /// 嘗試為描述加上括號，當前包含以下兩種情況：
        /// 1.被引用的 CardCommand 是群組或是詠唱詞條
        /// 2.被引用的卡片 CardCommand 1.是一個不會修改狀態的文字 2.會返回數值
        /// </summary>
        private static string TryAddBrackets(string v, CardCommand arg)
        {
            // get_ accessors and GetPercent are left unwrapped even when they return numbers,
            // although TryRemoveBrackets has already stripped their parentheses.
            if (arg.accessName != null)
            {
                if (arg.accessName.StartsWith("get_")) return v;
                if (arg.accessName == "GetPercent") return v;
            }
            // Groups and commands are tested first, so one that also returns a number gets square
            // brackets, not parentheses.
            if (arg.isGroup || arg.isCommand)
                return $"[{v}]";
            else if (IsReturnNumber(arg))
            {
                return $"({v})";
            }
            return v;
        }

        readonly static Type[] numberTypes = new[] { typeof(float),typeof(int) };
        private static bool IsReturnNumber(CardCommand cmd)
        {
            // Looks up the CardCommandRunner method by name and child count; if no method is
            // found, the command counts as not numeric.
            MethodInfo method = CodeUtility.GetMethod(typeof(CardCommandRunner), cmd.accessName, cmd.childCount);
            if(method != null)
            {
                // Only float and int return types count as numbers.
                if (numberTypes.Any((x) => method.ReturnType.Is(x))) return true;
            }
            return false;
        }
    }
}
