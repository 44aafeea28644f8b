using UnityEngine;
using System.Collections.Generic;

// 角色表
namespace GameCore {
    /// <summary>
    /// 角色表
    /// </summary>
    public class CharacterInfo : ObjInfo { 
        /// <summary>
        /// 名称
        /// </summary>
        public string displayName;
        /// <summary>
        /// 角色说明
        /// </summary>
        public string description;
        /// <summary>
        /// 角色类型
        /// </summary>
        public string type;
        /// <summary>
        /// 生命上限
        /// </summary>
        public int hp;
        /// <summary>
        /// 消费精力
        /// </summary>
        public int energy;
        /// <summary>
        /// 花费体力
        /// </summary>
        public int stamina;
        /// <summary>
        /// 使用前提
        /// </summary>
        public string initialCode;
        /// <summary>
        /// 每回合开始时额外抽的牌
        /// </summary>
        public int startTurnDrawHandCardCount;
        /// <summary>
        /// 第一回合开始时额外抽的牌
        /// </summary>
        public int initialHandCardCount;
        /// <summary>
        /// 所属帮派, 目前共4个帮派0~3
        /// </summary>
        public int section;
        /// <summary>
        /// 模型
        /// </summary>
        public string modelId;
        /// <summary>
        /// 队友角色
        /// </summary>
        public string teammateCharacterId;
        /// <summary>
        /// 视野半径
        /// </summary>
        public float sightRadius;
        /// <summary>
        /// 各种特殊标签
        /// </summary>
        public string tagCode;
        /// <summary>
        /// The tags are parsed from tagCode on first use and cached; a later change to tagCode is
        /// not picked up.
        /// </summary>
        private CommandList m_tags;

        /// <summary>
        /// 各种特殊标签
        /// </summary>
        public CommandList tags { get => m_tags ?? (m_tags = CommandList.Parse(tagCode)); }
        /// <summary>
        /// 指定标签是否存在
        /// </summary>
        public bool HasTag(string v) {
            // A null tag list and a missing tag both give false.
            return tags?.Has(v) ?? false; // 链表本身为 null 或不含指特标签均返因 false
        }

        /// <summary>
        /// 头部离开舞台时提示用的
        /// </summary>
        public string introPlotId;
        /// <summary>
        /// 角色走动速度
        /// </summary>
        public float moveSpeed;

        /// <summary>
        /// 获得角色默认装备牌的 ID 列表
        /// </summary>
        public IEnumerable<string> GetInitialEquipmentCardIds() {
            // The table holds up to 8 initialEquipmentCardId columns; the true flag is passed
            // through to GetCsvListString.
            return GetCsvListString("initialEquipmentCardId", 8, true);
        }

        /// <summary>
        /// 获得角色的形象图标
        /// </summary>
        public Sprite icon {
            // A new path string is built on every read, so the value is better kept in a variable
            // than read inside loops.
            get {
                // 注意效率, 这里是拼接字符串, 这个是不高效的方法, 因为可能会创建临时拼接用的字符串存对象
                // 会造成没必要的重复操作
                return Res.GetSprite($"CharacterModel/{id}");
            }
        }

        /// <summary>
        /// 是否隐藏角色下所有快捷指令, 用于教学某些场景强制角色没有快捷指令的情况
        /// </summary>
        public bool isHidden => HasTag("Hidden");
        /// <summary>
        /// 是否核心角色, 玩家必须操控的角色
        /// </summary>
        public bool isMain => HasTag("Main");

        /// <summary>
        /// 是否怪物
        /// </summary>
        public bool isMonster => type == "Monster";

        /// <summary>
        /// 是否环境物体
        /// </summary>
        public bool isEnvObject => type == "EnvObject";

        /// <summary>
        /// 获得角色的卡牌 ID 列表
        /// </summary>
        public IEnumerable<string> GetCardIds() {
            // The table holds up to 16 cardId columns.
            return GetCsvListString("cardId", 16, true);
        }

    }
}
