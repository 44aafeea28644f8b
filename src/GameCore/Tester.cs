/*
 * Debug helper component that gives keyboard shortcuts and a text command channel for testing the
 * game while it runs. Commands arrive in two ways: from a message.txt file in a product-named
 * folder under the temp path, read whenever the application focus changes, or from the F4 replay
 * of the last command kept in PlayerPrefs. Both paths go through RunCommand, which dispatches on
 * the first word. A focus change also clears the resource caches and rebuilds every character's
 * card lists and buff cards from their ids. TestLevel builds a fresh game from a tester profile's
 * card sets and per-stage adjustments, then loads the stage scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GameCore
{
    public class Tester : MonoBehaviour
    {
        /// <summary>
        /// Toggled with backquote+T; while it is true, Update sets the time scale on every frame.
        /// </summary>
        bool allowSpeedup;
        KeyCode[] keypadKeyCodes = new KeyCode[]
        {
            KeyCode.Keypad0, KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4,
            KeyCode.Keypad5, KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.Keypad9
        };

        void OnApplicationFocus()
        {
            Res.ClearCaches();
            // Once the caches are cleared, each card list is rebuilt from its own card ids, so the
            // entries get fresh data but keep their order.
            Character.all.Foreach(cha =>
            {
                cha.GetAllCardLists().Foreach(l =>
                {
                    // UI objects are captured before Reset replaces the elements and are handed
                    // back by position afterwards, so element i keeps the UI object it had.
                    var uiValues = l.Select(d => d.uiObj).ToArray();
                    l.Reset(l.Select(c => c.id).ToArray());
                    l.ClearUIUpToDate();
                    uiValues.Foreach((d, i) => l.GetElement(i).uiObj = d);
                });

                cha.buffDict.ClearUIUpToDate();
                // Each buff's card is recreated from its id, and the owner read beforehand is set
                // on the new card.
                cha.buffDict.dict.Values.Foreach(x =>
                {
                    var owner = x.card.owner;
                    x.card = CardInfo.Create(x.card.id);
                    x.card.owner = owner;

                });
            });

            var filePath = System.IO.Path.GetTempPath() + "/" + Application.productName + "/message.txt";
            // A missing file ends the handler here, after the reload above has already run.
            if (!System.IO.File.Exists(filePath)) return;

            var code = System.IO.File.ReadAllText(filePath);
            // Errors are logged rather than rethrown, so the file is still deleted when the
            // command fails and the command is not run again on the next focus change.
            try
            {
                RunCommand(code);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            System.IO.File.Delete(filePath);
        }

        /// <summary>
        /// Stored in PlayerPrefs, so F4 can replay the last command in a later session.
        /// </summary>
        static string lastCommand
        {
            get => PlayerPrefs.GetString("Tester.lastCommand");
            set => PlayerPrefs.SetString("Tester.lastCommand", value);
        }
        /// <summary>
        /// Selects the tester profile; it reads as "1" until a Tester command sets it.
        /// </summary>
        static string testerId
        {
            get => PlayerPrefs.GetString("Tester.testerId", "1");
            set => PlayerPrefs.SetString("Tester.testerId", value);
        }
        /// <summary>
        /// Looked up again on every access, so a changed testerId takes effect at once.
        /// </summary>
        static TesterInfo setting => Res.Testers.Get(testerId);
        void RunCommand(string code)
        {
            code = code.Trim();
            Util.Log("[RunCommand]" + code);

            // The text is split on single spaces, so two spaces in a row yield an empty argument
            // token. For example, "Card X" gives the name Card and the first child X.
            var codes = code.Split(' ');
            var cmd = Command.CreateCommand(codes.Elem(0), codes.Skip(1).Select(x => Command.Parse(x)));
            var cmd0 = cmd.child0;
            var cmd1 = cmd.child1;
            switch (cmd.name)
            {
                case "Card":

                    // The card's definition is logged only when it exists, but the card is drawn
                    // or created and added to the saved deck in either case.
                    var card = Res.Cards.Get(cmd0);
                    if (card != null)
                    {
                        card.Do(x => Util.Log(x, x?.command, "\n" + x?.command?.ToDebugString()));
                    }

                    Util.playerCha.DrawCardOrCreate(cmd0);
                    Util.playerCha.archive.deckCardIds.Add(cmd0);
                    break;
                case "Tester":
                    testerId = cmd0;
                    Util.Log($"Set testerId to '{testerId}'");
                    break;

                case "Cardset":
                    // The level index is the number at the end of the second argument, or 0 if
                    // there is none.
                    TestLevel(Util.GetPostfixNumber(cmd1, 0));
                    break;
                case "Stage":
                    // The level index is taken from the stage, and that stage is then forced onto
                    // the level.
                    var stage = Res.Stages.Get(cmd0);
                    TestLevel(stage.levelIndex, stage);
                    break;

                // Any other name is resolved by reflection against Character methods and run on
                // the player character with the parsed arguments.
                default:
                    CodeUtility.InvokeMethod(typeof(Character), Util.playerCha, cmd);
                    break;
            }
            // Reached only when no exception escapes, so a failing command is not saved for F4
            // replay.
            lastCommand = code;
        }
        private void Awake()
        {
        }
        /// <summary>
        /// Sets up a game as if the player had reached levelIndex. Each of two characters gets the
        /// first levelIndex cards of the profile's card set, and every earlier level applies its
        /// tester card removal and max HP bonus. For example, levelIndex 2 adds two cards per
        /// character and applies the stage columns of the levels listed before the one with index
        /// 2.
        /// </summary>
        void TestLevel(int levelIndex, StageInfo stageToTest = null)
        {
            // The reset comes first so the archive and levels used below are fresh, and
            // InitArchive must run before the deck edits that read gameArchive.
            Util.app.ResetGame();
            Util.game.InitArchive(setting.characterId);
            // A stage read after the caches were cleared gets its level only from the new game.
            if (stageToTest != null) levelIndex = stageToTest.levelIndex;

            Util.game.currentLevelIndex = levelIndex;
            Action<int> addCards = chaIndex =>
            {
                var chaArchive = Util.gameArchive.player.characters.Elem(chaIndex);
                var id = setting.GetCardSetId(chaIndex);
                var cardset = Res.Cardsets.Get(id);
                // When chaArchive or its deck is null, nothing is added.
                cardset.GetCardIds().Take(levelIndex).Foreach(x => chaArchive?.deckCardIds?.Add(x));
            };
            addCards(0);
            addCards(1);

            // TakeWhile stops at the first level whose index matches, so only the levels listed
            // before the target are applied; if no level matches, all of them are.
            Util.game.levels.TakeWhile(x => x.index != levelIndex).Foreach(level =>
            {
                var stage = level.stage;
                // The index i, 0 or 1, picks the per-character column; for example,
                // testerRemoveCardId1 is for the second character.
                Enumerable.Range(0, 2).Foreach((x, i) =>
                {
                    string card = stage.csvElement.TryGetString($"testerRemoveCardId{i}");
                    Util.gameArchive.player.characters?.Elem(i)?.deckCardIds?.Remove(card);
                });
                Enumerable.Range(0, 2).Foreach((x, i) =>
                {
                    float v = stage.csvElement.TryGetFloat($"testerIncreaseMaxHp{i}");
                    Util.gameArchive.player.characters?.Elem(i)?.Do(c =>
                    {
                        c.maxHp += v;
                        // HP is refilled to the raised maximum.
                        c.hp = c.maxHp;
                    });
                });
            });

            // Done after the deck edits, so the chosen stage replaces the stage the current level
            // had.
            if (stageToTest != null) Util.game.currentLevel.stage = stageToTest;
            Util.LoadScene<StageScene>();
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F4))
            {
                RunCommand(lastCommand);
            }
            if (Input.GetKeyDown(KeyCode.F5))
            {
                Res.ClearCaches();
                Util.app.LoadGame();
                // Validation pass after the reload. Every non-event command in each card's tree
                // must have a row in the card command table and a public method of the same name
                // on CardCommandRunner, and each miss is logged with the card.
                foreach (var card in Res.Cards.GetAll())
                {
                    card?.command?.GetChildrenDeep().Where(x => x.isCommand && !x.isEvent).Foreach(x =>
                    {
                        var def = Res.CardCommands.Get(x.accessName, false);
                        if (def == null)
                            Debug.LogError($"{x.accessName} not found in 'CardCommand.csv', card: {card}");
                        else if (typeof(CardCommandRunner).GetMethods().Find(m => m.Name == x.accessName) == null)
                            Debug.LogError($"{x.accessName} not found in {typeof(CardCommandRunner)}, card: {card}");
                    });
                }
            }

            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.R))
            {
                Util.app.ResetGame();
                Debug.Log("ResetGame");
            }
            if (Input.GetKeyDown(KeyCode.F6))
            {
                // Logs one tab-separated row per card with a display name: id, name, and the
                // description on one line with anything in angle brackets removed.
                Debug.Log(Res.Cards.GetAll().Where(x => !x.displayName.IsNullOrEmpty()).Select(x => x.id + "\t" + x.displayName + "\t" + x.description.Replace("\n", " ").RegexReplace("<[^<>]*>", "")).JoinStrings("\n"));
            }
            // Holding backquote enables the cheat keys below.
            if (Input.GetKey(KeyCode.BackQuote))
            {
                if (Input.GetKeyDown(KeyCode.T))
                {
                    allowSpeedup = !allowSpeedup;
                    Debug.Log($"allowSpeedup:{allowSpeedup}");
                }
                if (Input.GetKeyDown(KeyCode.E))
                {
                    // In a stage, the current-turn character gets 99 energy and stamina; anywhere
                    // else, the saved player gets 9999 more money.
                    if (Util.stageScene)
                    {
                        Util.stageScene.curTurnCha.value.energy.value = 99;
                        Util.stageScene.curTurnCha.value.stamina.value = 99;
                        Debug.Log($"playerCha.energy:{Util.playerCha.energy};playerCha.stamina:{Util.playerCha.stamina};");
                    }
                    else
                    {
                        Util.gameArchive.player.money += 9999;
                        Debug.Log($"archive.player.money:{Util.gameArchive.player.money}");
                    }
                }
                if (Input.GetKeyDown(KeyCode.H) && Util.stageScene)
                {
                    Util.stageScene.curTurnCha.value.hp.value = 99;
                    Debug.Log($"playerCha.hp:{Util.playerCha.hp}");
                }

                if (Input.GetKeyDown(KeyCode.X))
                {
                    Util.app.currentScene.Exit();
                }
                if (Input.GetKeyDown(KeyCode.C) && Util.stageScene)
                {
                    Util.stageScene.PlayerEndTurn();
                }
            }

            // K plus a left click kills every character whose collider bounds the camera ray hits.
            // It also discards the hand card under the pointer, located by the sibling index of
            // its parent.
            if (Input.GetKey(KeyCode.K) && Input.GetMouseButtonDown(0))
            {
                var ray = Util.GetWorldCamera().ScreenPointToRay(Input.mousePosition);
                Util.stageScene.allChas.Foreach(cha =>
                {
                    if (cha.co.bounds.IntersectRay(ray))
                        cha.Die();
                });
                TELVIRIXInputModule.GetPointerEventDatas()?.Values?.FirstOrDefault()?.pointerEnter?.Do(x =>
                {
                    if (x?.transform?.parent?.name?.Contains("Card") == true)
                    {
                        Util.stageScene.curTurnCha.value.DiscardHandCardByIndex(x.transform.parent.GetSiblingIndex());
                    }
                });
            }

            // The time scale is touched only while speedup is allowed; holding T then runs the
            // game at 99x.
            if (allowSpeedup) Time.timeScale = Input.GetKey(KeyCode.T) ? 99f : 1f;


        }
    }
}
