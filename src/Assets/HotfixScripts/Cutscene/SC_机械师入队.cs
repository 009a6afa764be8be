/*
 * Plays a one-time recruitment cutscene when the save has no actor "main2", and otherwise shows
 * only the normal grandpa object. The scene is a single chain of callbacks. Each
 * StoryHelper.HandleMovement runs its movement list and then calls its delegate. Each
 * TalkPanel.Open calls its second delegate to move to the next line. StoryHelper.OnStart runs
 * before the chain, and StoryHelper.OnEnd runs only in the final HandleNewHumanJoin callback,
 * which also swaps the story objects back to the normal grandpa.
 */
using System.Collections.Generic;
using UnityEngine;

public class SC_机械师入队 : MonoBehaviour
{

	public GameObject storyYeye;

	public GameObject storyMain2;

	public GameObject normalYeye;

	private void Start()
	{
		// The cutscene branch runs only when the save lacks "main2". When the actor is present,
		// the else branch sets up the same end state the cutscene leaves behind.
		if (!SaveManager.GetSavePlayer().HasActor("main2"))
		{
			storyYeye.SetActive(value: true);
			storyMain2.SetActive(value: true);
			normalYeye.SetActive(value: false);
			// Paired with StoryHelper.OnEnd at the very end of the chain. If any step never calls
			// its continuation, OnEnd is never reached.
			StoryHelper.OnStart();
			// Portraits and names are resolved once here and captured by every nested delegate
			// below. The grandpa lines pass a null sprite and a literal name.
			Sprite headSprite = SpriteUtil.GetHeadSprite("main1");
			Sprite headSprite2 = DataUtil.actorConfigDic["main2"].GetHeadSprite();
			string name = SaveManager.GetSavePlayer().nameDic["main1"];
			string nameById = StringUtil.GetNameById("main2");
			GameObject playerObj = GameManager.GetInstance().player;
			// The player walks up three tiles before the first line is shown. Every later step is
			// nested inside this completion delegate.
			StoryHelper.HandleMovement(playerObj, delegate
			{
				// In every Open call here the first delegate is empty and the second one starts
				// the next step, so the dialog nests one level deeper per line.
				TalkPanel.GetInstance().Open(headSprite2, nameById, "爷爷，你就给我\n买个战车吧。", delegate
				{
				}, delegate
				{
					TalkPanel.GetInstance().Open(null, "爷爷", "你当爷爷是\n取款机啊？\n还买战车？", delegate
					{
					}, delegate
					{
						TalkPanel.GetInstance().Open(headSprite2, nameById, "那你给我\n启动资金，\n我要出门冒险！", delegate
						{
						}, delegate
						{
							TalkPanel.GetInstance().Open(null, "爷爷", "太危险了！你一个人怎么行，\n再说了你就只会些机械本领，\n拿什么战斗？", delegate
							{
							}, delegate
							{
								TalkPanel.GetInstance().Open(headSprite, name, "机械本领？\n我正好需要一名\n机械师作为同伴。", delegate
								{
								}, delegate
								{
									// The panel is closed before the movement steps so no text
									// stays on screen while characters turn and walk.
									TalkPanel.GetInstance().Close();
									// The movements run strictly in sequence. Grandpa faces down,
									// then main2 moves down and faces left, then the player faces
									// right, and only then does the talk resume.
									StoryHelper.HandleMovement(storyYeye, delegate
									{
										StoryHelper.HandleMovement(storyMain2, delegate
										{
											StoryHelper.HandleMovement(playerObj, delegate
											{
												TalkPanel.GetInstance().Open(headSprite2, nameById, "真的吗？\n那你有战车吗？", delegate
												{
												}, delegate
												{
													TalkPanel.GetInstance().Open(headSprite, name, "当然，我是一名猎人。\n猎人当然有战车。", delegate
													{
													}, delegate
													{
														TalkPanel.GetInstance().Close();
														StoryHelper.HandleMovement(storyMain2, delegate
														{
															StoryHelper.HandleMovement(playerObj, delegate
															{
																TalkPanel.GetInstance().Open(headSprite2, nameById, "爷爷，我找到同伴了。", delegate
																{
																}, delegate
																{
																	TalkPanel.GetInstance().Open(null, "爷爷", "唉—\n你去吧！\n吃不了苦就早点回家。", delegate
																	{
																	}, delegate
																	{
																		TalkPanel.GetInstance().Close();
																		StoryHelper.HandleMovement(storyMain2, delegate
																		{
																			StoryHelper.HandleMovement(playerObj, delegate
																			{
																				TalkPanel.GetInstance().Open(headSprite2, nameById, "那么，请多指教了。", delegate
																				{
																				}, delegate
																				{
																					TalkPanel.GetInstance().Close();
																					// The story objects stay active until the join
																					// callback fires. Only then are they hidden and the
																					// normal grandpa shown again.
																					GameManager.GetInstance().HandleNewHumanJoin("main2", null, delegate
																					{
																						StoryHelper.OnEnd();
																						storyYeye.SetActive(value: false);
																						storyMain2.SetActive(value: false);
																						normalYeye.SetActive(value: true);
																					});
																				});
																			}, new List<MovementType> { MovementType.FaceRight });
																		}, new List<MovementType> { MovementType.FaceLeft });
																	});
																});
															}, new List<MovementType> { MovementType.FaceUp });
														}, new List<MovementType> { MovementType.FaceUp });
													});
												});
											}, new List<MovementType> { MovementType.FaceRight });
										}, new List<MovementType> { MovementType.MoveDown, MovementType.FaceLeft });
									}, new List<MovementType> { MovementType.FaceDown });
								});
							});
						});
					});
				});
			}, new List<MovementType> { MovementType.MoveUp, MovementType.MoveUp, MovementType.MoveUp });
		}
		else
		{
			storyYeye.SetActive(value: false);
			storyMain2.SetActive(value: false);
			normalYeye.SetActive(value: true);
		}
	}
}
