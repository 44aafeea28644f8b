/*
 * Defines card data and the list that holds cards. CardInfo keeps several text fields (tags, aim
 * types, preferred targets, command code, effect code) and parses each one into command objects
 * the first time it is read, then caches the result. Its description comes from a CSV column if
 * that has text, and is otherwise built from the parsed command tree. CommandList wraps a parsed
 * list of commands so callers can look them up by name. CardList holds cards and keeps each card's
 * parentCardList and owner in step with which list it is in. Every insertion detaches the card
 * from its current list first, so a card belongs to at most one CardList at a time.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Text;
using UnityEngine;


namespace GameCore
{
    public class CommandList
    {
        /// <summary>
        /// Stays null until Parse assigns it, so Has on a CommandList made with the public
        /// constructor finds nothing.
        /// </summary>
        List<Command> list;

        public CommandList()
        {

        }
        public static CommandList Parse(string code)
        {
            var r = new CommandList();
            r.list = Command.ParseMultiple(code);
            return r;
        }

        /// <summary>
        /// Matches only on the command name, exactly and case-sensitively; the arguments are
        /// ignored.
        /// </summary>
        public bool Has(string v)
        {
            return   list?.Find(x => x.name == v) != null;
        }
        public IEnumerable<Command> GetAll()
        {
            return list;
        }
        public int count
        {
            get
            {
                return list.Count;
            }
        }

    }
    public class CardInfo : ObjInfo
    {
        public string displayName; //因为id会包含一些特殊符号，用来做显示的时候不是很合适，提供这个

        public int energyReq;
        public int section;
        public float range;

        public float spreadRadius;
        public string testerCharacterId;
        public int price;


        public string tagCode;

        /// <summary>
        /// Parsed from tagCode on the first read and cached in m_tags, so a later change to tagCode
        /// is not seen. Setting this property to null makes the next read parse tagCode again.
        /// </summary>
        CommandList tags
        {
            get
            {
                return m_tags ?? (m_tags = CommandList.Parse(tagCode));
            }
            set
            {
                m_tags = value;
            }
        }

        public bool HasTag(string v)
        {
            // Comparing with true turns a null result (no parsed list) into false.
            return tags?.Has(v) == true;
        }

        public bool isPositiveBuff
        {
            get
            {
                // Either spelling of the tag marks the card.
                return HasTag("PositiveBuff")
                   || HasTag("PosiBuff");
            }
        }

        public bool isNegativeBuff
        {
            get
            {
                return HasTag("NegativeBuff")
                    || HasTag("NegaBuff")
                    || HasTag("Debuff");
            }
        }
        public bool isEquipment
        {
            get
            {
                return HasTag("Equipment");
            }
        }
        public bool isBuff
        {
            get
            {
                // Equipment counts as a buff even without a buff tag.
                return isPositiveBuff || isNegativeBuff || isEquipment;
            }
        }




        public string aimTypeCode;
        /// <summary>
        /// Uses the same parse-once cache as tags, here over aimTypeCode.
        /// </summary>
        CommandList aimTypes
        {
            get
            {
                return m_aimTypes ?? (m_aimTypes = CommandList.Parse(aimTypeCode));
            }
            set
            {
                m_aimTypes = value; 
            }
        }
        public bool HasAimType(string v)
        {
            return aimTypes?.Has(v) == true;
        }
        public bool isAimSingleTargetOnly
        {
            get
            {
                return HasAimType("SingleOnly");
            }
        }
        public bool isAimEnvOnly
        {
            get
            {
                return HasAimType("EnvOnly");
            }
        }
        public bool isAimThroughWall
        {
            get
            {
                return HasAimType("ThroughWall");
            }
        }


        public string perferredTargetTypeCode;
        /// <summary>
        /// Uses the same parse-once cache, over perferredTargetTypeCode; the setter is public, so
        /// callers can replace the parsed list directly.
        /// </summary>
        public CommandList perferredTargetTypes
        {
            get
            {
                return m_perferredTargetTypes ?? (m_perferredTargetTypes = CommandList.Parse(perferredTargetTypeCode));
            }
            set
            {
                m_perferredTargetTypes = value;
            }
        }


        public bool isHarmful
        {
            // The checks are independent: a card whose list has both "emy" and "self" is both
            // harmful and helpful, and only a card with neither is neutral.
            get { return perferredTargetTypes?.Has("emy") == true; }
        }
        public bool isHelpful
        {
            get
            {
                return perferredTargetTypes?.Has("self") == true;
            }
        }


        public bool isNeutral
        {
            get { return !isHarmful && !isHelpful; }
        }



        bool? m_isAoeShrinkOrder;
        //记录这个比较好，因为遍历比较耗时
        internal bool isAoeShrinkOrder
        {
            get
            {
                if (m_isAoeShrinkOrder == null)
                {
                    // Any command anywhere under the root whose access name contains "PushForce"
                    // marks the card; a card with empty code has no command and is not marked.
                    m_isAoeShrinkOrder = command?.GetChildrenDeep().FirstOrDefault(x => x?.accessName?.Contains("PushForce") == true) != null;
                }
                // The cast cannot fail because the branch above always sets the field.
                return (bool)m_isAoeShrinkOrder;
            }
        }


        CardList m_parentCardList;
        public CardList parentCardList
        {
            get => m_parentCardList;
            set => m_parentCardList = value;
        }
        /// <summary>
        /// Needs the card to be in a list; a detached card has a null parentCardList, and this
        /// getter does not check for it.
        /// </summary>
        public int indexInParentCardList
        {
            get
            {
                return parentCardList.IndexOf(this);
            }
        }

        Character m_owner;
        public Character owner
        {
            get => m_owner;
            set => m_owner = value;
        }

        public string code;
        CardCommand m_command;
        /// <summary>
        /// For empty code ParseCommand returns null, so nothing is cached and every read calls it
        /// again; each of those calls returns early.
        /// </summary>
        public CardCommand command
        {
            get
            {
                if (m_command == null)
                    m_command = ParseCommand(code);
                return m_command;
            }
        }

        public string effectCode;

        CardEffectCommand m_effectCommand;

        public CardEffectCommand effectCommand
        {
            get
            {
                if (m_effectCommand == null)
                {
                    // The parsed effect is cached only when Parse returns a non-null value.
                    m_effectCommand = Command<CardEffectCommand>.Parse(effectCode);
                }
                return m_effectCommand;
            }
        }


        string m_description;
        /// <summary>
        /// The setter overrides the generated text; setting null makes the next read build it
        /// again.
        /// </summary>
        public string description
        {
            get
            {
                if (m_description == null)
                    m_description = LoadDescription();

                return m_description;
            }
            set
            {
                m_description = value;
            }
        }

        /// <summary>
        /// A non-empty CSV "description" wins and is only decorated. Otherwise each top-level
        /// command's description is used; with two children "A" and "B" this gives "1.A;\n2.B", and
        /// a single child is not numbered.
        /// </summary>
        string LoadDescription()
        {
            var des = csvElement?.GetString("description");
            if(!StringExtension.IsNullOrEmpty(des))
            {

                return new CardCommandInfo().GetDecoratedDescription(des);
            }
            var list = command?.children
                            ?.Select(x => x.description)
                            .ToList()
                            ;
            if (list?.Count > 1)
            {
                list = list.Select((x, i) => string.Format("{0}.{1}", i + 1, x)).ToList();
            }
            string result = list?.JoinStrings(";\n");

            if (spreadRadius > 0)
            {
                // Adds the Spread description with the radius as its one argument, in parentheses,
                // on a line above the rest. If the command gave no text, only this line remains.
                result = $"({Res.CardCommands.Get("Spread", true).GetDecoratedDescription(new CardCommand[] { Command<CardCommand>.Parse(spreadRadius.ToString()) })})\n" + result;
            }
            // Full-width commas become ASCII commas, then each ",," pair is reduced to one comma.
            result = result?.Replace("，", ",").Replace(",,", ",");

            return result;
        }

        List<CardInfo> m_quotedCards;
        public List<CardInfo> quotedCards
        {
            get
            {
                if (m_quotedCards == null)
                    m_quotedCards = LoadQuotedCards();
                return m_quotedCards;
            }
        }
        /// <summary>
        /// The result always starts with this card itself, so a card with no quoted cards returns a
        /// one-element list.
        /// </summary>
        List<CardInfo> LoadQuotedCards()
        {
            List<CardInfo> cards = new List<CardInfo>();
            cards.Add(this);
            // Cached before the quoted cards are expanded, so a card reached again through a
            // cycle of references reads this list instead of loading it anew.
            m_quotedCards = cards;
            var list = command?.quotedCards ?? Enumerable.Empty<CardInfo>();
            foreach (var i in list)
            {
                // Duplicates are found by id, not by reference, so two separate CardInfo objects
                // with the same id are listed once.
                var sameCard = cards.Find(x => x.id == i?.id);
                if(sameCard == null)
                {
                    cards.Add(i);

                    // Only one extra level is expanded here, but each child's own quotedCards
                    // already includes its children through this same method, so depth comes from
                    // recursion; a cycle of references ends at a card whose list is being loaded.
                    var subRelatedCardList = i?.quotedCards ?? Enumerable.Empty<CardInfo>();
                    foreach (var n in subRelatedCardList)
                    {
                        var sameCardSub = cards.Find(x => x.id == n?.id);
                        if (sameCardSub == null)
                        {
                            cards.Add(n);
                        }
                    }
                }
            }
            return cards;
        }

        /// <summary>
        /// The cards whose display name appears in the text as the yellow-tagged name that {cn:N}
        /// writes; an empty list if none.
        /// </summary>
        public static List<CardInfo> FindDisplayCardsInString(string str)
        {
            // Scans every card in Res.Cards. Cards without a display name are skipped, because an
            // empty name would match any string.
            return Res.Cards.GetAll()
                .Where(x => !StringExtension.IsNullOrEmpty(x?.displayName) && str.Contains(x.displayName.AddRichTagYellow()))
                .ToList();
        }

        public override string ToString()
        {
            return string.Format("{0}-{1}",id, displayName);
        }

        public Sprite uiArtSprite
        {
            get
            {
                return Res.GetCardArt(id, false);
            }
        }
        public Sprite uiBuffBackgroundSprite
        {
            get
            {
                // An empty backgroundId resolves to folder "1", giving "CardBackground/1/Buff";
                // the other background sprites follow the same pattern.
                var bk = string.Format("CardBackground/{0}/Buff", backgroundIdOrDefault);
                return Res.GetSprite(bk, true);
            }
        }

        public Sprite uiCardBackgroundSprite
        {
            get
            {
                var bk = string.Format("CardBackground/{0}/Card", backgroundIdOrDefault);
                return Res.GetSprite(bk, true);
            }
        }


        public Sprite uiCardSmallBackgroundSprite
        {
            get
            {
                var bk = string.Format("CardBackground/{0}/Small", backgroundIdOrDefault);
                return Res.GetSprite(bk, true);
            }
        }

        public Sprite uiCardGlowSprite
        {
            get
            {
                var bk = string.Format("CardBackground/{0}/CardGlow", backgroundIdOrDefault);
                return Res.GetSprite(bk, true);
            }
        }

        bool m_uiUseSmallBackground;
        public bool uiUseSmallBackground
        {
            get => m_uiUseSmallBackground;
            set => m_uiUseSmallBackground = value;
        }

        public string backgroundId;
        public string backgroundIdOrDefault
        {
            get
            {
                return StringExtension.IsNullOrEmpty(backgroundId) ? "1" : this.backgroundId;
            }
        }

        public void RefreshUICardInfo(Transform cardUI)
        {
            RefreshUICardInfo(cardUI, false, false);
        }
        public void RefreshUICardInfo(Transform cardUI, Character cha)
        {
            // Glow is shown only when the character can pay the card's energy cost and the player
            // controls that character.
            var glow = cha.IsEnergyEnoughToUseCard(this) && cha.isPlayerControllable;
            RefreshUICardInfo(cardUI, false, glow);
        }

        public void RefreshUICardInfo(Transform cardUI, bool showBack, bool showGlow)
        {
            // Adds a UICardInfo component to the transform if it has none, so any card UI object
            // can be refreshed.
            cardUI.GetOrAddComponent<UICardInfo>().Refresh(this, showBack, showGlow);
        }
        public object uiObj
        {
            get => m_uiObj;
            set => m_uiObj = value;
        }
        public static CardInfo Create(string id)
        {
            // Returns a Clone of the Res.Cards entry, or null when Get returns null.
            return Res.Cards.Get(id, true)?.Clone<CardInfo>();
        }

        CommandList m_tags;
        CommandList m_aimTypes;
        CommandList m_perferredTargetTypes;

        object m_uiObj;

        /// <summary>
        /// All top-level commands become children of one group root, and LoadDescription reads them
        /// back through that root's children.
        /// </summary>
        public CardCommand ParseCommand(string code)
        {
            if (StringExtension.IsNullOrEmpty(code))
                return null;

            var cmds = CardCommand.ParseMultiple(code);
            var root = CardCommand.CreateGroup(cmds);
            root.SetChildren(cmds);
            return root;
        }

    }

    public class CardEffectCommand : Command<CardEffectCommand>
    {
        public CardEffectCommand()
        {

        }
        public string effectId
        {
            get
            {
                // For the command form the first argument is taken as the id; otherwise the bare
                // name is used.
                return isCommand ? (string)child0 : name;
            }
        }
    }
    /// <summary>
    /// Membership rule: a card is in this list exactly when its parentCardList is this list, and
    /// its owner is then this list's owner. Every change goes through SetCardParent or
    /// UnparentCard.
    /// </summary>
    public class CardList : IEnumerable<CardInfo>, IUIValue
    {
        TELVIRIXList<CardInfo> list = new TELVIRIXList<CardInfo>();
        /// <summary>
        /// When debugName is omitted, the compiler fills in the calling member's name. It appears
        /// only in the error raised by UnparentCard.
        /// </summary>
        public CardList(Character owner, [System.Runtime.CompilerServices.CallerMemberNameAttribute] string debugName = null)
        {
            this.debugName = debugName;
            this.owner = owner;
        }

        Character m_owner;
        public Character owner
        {
            get => m_owner;
            private set => m_owner = value;
        }





        string m_debugName;

        public string debugName
        {
            get => m_debugName;
            set => m_debugName = value;
        }
        public CardInfo SearchCard(string filterCode) //只查找出第一张卡
        {
            return SearchCards(filterCode)?.FirstOrDefault();
        }
        /// <summary>
        /// The filter is split on '|' and each piece is parsed as a command. "tag" keeps cards
        /// having that tag, "id" keeps cards with that exact id, and other names are ignored.
        /// Pieces combine as AND. The result is lazy, so it reflects the list at the time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<CardInfo> SearchCards(string filterCode)
        {
            var enumerable = (IEnumerable<CardInfo>)this;
            foreach (var cmd in filterCode.Split('|').Select(x => Command.Parse(x)))
            {
                switch (cmd.name)
                {
                    case "tag":
                        enumerable = enumerable.Where(x => x.HasTag(cmd.child0));
                        break;
                    case "id":
                        enumerable = enumerable.Where(x => x.id == (string)cmd.child0);
                        break;
                }
            }
            return enumerable;
        }

        /// <summary>
        /// A null card is ignored. The card is detached first without error checks, so when a card
        /// already in this list is moved, the index refers to positions in the shortened list.
        /// </summary>
        void SetCardParent(CardInfo card, int index)
        {
            if (card == null)
                return;

            TryUnparentCard(card);
            card.parentCardList = this;
            card.owner = owner;
            list.Insert(index, card);
        }

        void TryUnparentCard(CardInfo card)
        {
            UnparentCard(card, false);
        }

        void UnparentCard(CardInfo card)
        {
            UnparentCard(card, true);
        }
        /// <summary>
        /// The card is removed from the list it actually belongs to, which need not be this one
        /// when throwError is false. This is how SetCardParent pulls a card out of another
        /// CardList. Owner is cleared too.
        /// </summary>
        void UnparentCard(CardInfo card, bool throwError)
        {
            if (card == null)
                return;

            if (throwError && card.parentCardList != this)
                throw new InvalidOperationException(string.Format("'{0}' is not this '{1}' CardList element. its parent id:'{2}'", card, debugName, card?.parentCardList?.debugName));
            card.parentCardList?.list.Remove(card);
            card.parentCardList = null;
            card.owner = null;
        }

        public int Count
        {
            get
            {
                return list.Count;
            }
        }
        public CardInfo GetElement(int index)
        {
            return list.Elem(index);
        }
        public CardInfo Find(Predicate<CardInfo> p)
        {
            return list.Find(p);
        }

        public IEnumerator<CardInfo> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public Dictionary<object, bool> uiUpToDateDict
        { get { return list.uiUpToDateDict; } set { list.uiUpToDateDict = value; } }

        public TELVIRIXEvent onChanged
        {
            get
            {
                return list.onChanged;
            }
        }

        /// <summary>
        /// When the id is unknown and Get returns null, SetCardParent ignores the null card, so Add
        /// and Insert by id add nothing and report no error.
        /// </summary>
        CardInfo CreateCard(string id, int index)
        {
            var card = Res.Cards.Get(id, true)?.Clone<CardInfo>();
            SetCardParent(card, index);
            return card;
        }


        public virtual void Add(string id)
        {
            CreateCard(id, Count);
        }

        public virtual bool Contains(string id)
        {
            return list.Find(x => x.id == id) != null;
        }

        public virtual void Insert(int index, string id)
        {
            CreateCard(id, index);
        }

        public virtual bool Remove(string id)
        {
            // Only the first card with this id is removed.
            var index = list.FindIndex(x => x.id == id);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public virtual void AddRange(IEnumerable<CardInfo> cards)
        {
            // Copying to an array first keeps enumeration stable, because each Add detaches a card
            // from the list it came from, which may be the list being enumerated.
            foreach (var card in cards.ToArray())
            {
                Add(card);
            }
        }
        public virtual void AddRange(IEnumerable<string> ids)
        {
            foreach (var id in ids.ToArray())
            {
                Add(id);
            }
        }
        public virtual void Reset(IEnumerable<string> ids)
        {
            Clear();
            AddRange(ids);
        }


        /// <summary>
        /// Iterates over a copy because each UnparentCard call removes that card from list. The
        /// throwing overload is used, since every card here has this list as its parent.
        /// </summary>
        public virtual void Clear()
        {
            foreach (var card in list.ToArray())
            {
                UnparentCard(card);
            }
        }

        public virtual int IndexOf(CardInfo card)
        {
            return list.IndexOf(card);
        }

        public virtual void Add(CardInfo card)
        {
            // Detached first, so a card already in this list goes to the end of the shorter list.
            TryUnparentCard(card);
            Insert(Count, card);
        }

        public virtual bool Contains(CardInfo card)
        {
            return list.Contains(card);
        }

        public virtual void Remove(CardInfo card)
        {
            // Throws InvalidOperationException if the card belongs to another list or to none; a
            // null card is ignored.
            UnparentCard(card);
        }
        public virtual void RemoveAt(int index)
        {
            UnparentCard(list.Elem(index));
        }
        public virtual void Insert(int index, CardInfo card)
        {
            SetCardParent(card, index);
        }
    }
}
