/*
 * Lets a guard ask whether the player wants to go on, and answering yes gives one of two replies
 * depending on whether the saved name dictionary holds the key "tank_wenshi". Only when that key
 * is present is the "laduoguanka" event stat set to 1.
 */
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// 拉多关卡
///
/// 守卫询问是否通过，拥有 tank_wenshi 时才放行
/// </summary>
public class Talk拉多关卡 : TalkBase
{
	private UnityEngine.Sprite headPlayer;
	private string namePlayer;
	public override string OnTalkInit()
	{
		base.OnTalkInit();
		headPlayer = SpriteUtil.GetHeadSprite("main1");
		SavePlayer savePlayer = SaveManager.instance.savePlayer;
		namePlayer = savePlayer.nameDic["main1"];

		List<TalkItem> itemList = new List<TalkItem>();

		// The check reads a key in nameDic, not the party or the item list, and it is done once
		// when the talk opens.
		bool hasNo1 = SaveManager.GetSavePlayer().nameDic.ContainsKey("tank_wenshi");

		List<ChoiceItem> ChoiceItemList = new List<ChoiceItem> {
				new ChoiceItem("是", () =>
				{
					ChoicePanel.GetInstance().Close();
					if (hasNo1)
					{
						// Sets the event to 1 rather than adding to it, so choosing yes again
						// leaves it at 1.
						SaveManager.GetSavePlayer().UpdateEventStat("laduoguanka", 1);
						HandleTalk("t1000");//是
					}
					else
					{
						HandleTalk("t2000");//是
					}
				}),
				new ChoiceItem("否", () =>
				{
					ChoicePanel.GetInstance().Close();
					HandleTalk("t9999");//否
				})
			}; 

		
		itemList.Add(new TalkItem("t0001", "守卫", "打算从这儿\n往前取吗？",null, ChoiceItemList));
		itemList.Add(new TalkItem("t1000", "守卫", "那么过去吧！\n小心点，前面的怪物\n很凶！", null, "t9999"));
		itemList.Add(new TalkItem("t2000", "守卫", "前面的怪物\n很凶\n我劝你不要过去！", null, "t9999"));


		foreach (var item in itemList)
		{
			talkDic.Add(item.talkId, item);
		}
		return "t0001";
	}

	public override void OnTalkEnd()
	{
		base.OnTalkEnd();
	}
}
