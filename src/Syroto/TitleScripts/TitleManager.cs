/*
 * Singleton title-screen controller. Awake registers it and caps the frame rate at 60, and Start
 * initialises data and enables the name and save panels. When a key is pressed while canPressKey
 * is set and not in online mode, it opens name entry if every save slot is empty, and the save
 * panel otherwise. OnStartGame then builds a fresh save and loads the Game scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TitleManager : MonoBehaviour
{
	private static TitleManager instance;
	public static TitleManager GetInstance()
	{
		return instance;
	}
	public AudioClip audioClip;
	public GameObject tipObj;

	public GetnamePanel GetnamePanel;
	public SavePanel SavePanel;
	
	internal bool canPressKey;
	
	private void Awake()
	{
		instance=this;
		Application.targetFrameRate=60;
	}
	
	// Start is called before the first frame update
	void Start()
	{
		//初始化数据
		DataUtil.InitData();
		tipObj.SetActive(false);
		GetnamePanel.gameObject.SetActive(true);
		SavePanel.gameObject.SetActive(true);
	}
	
	// Update is called once per frame
	void Update()
	{
		if(UnityEngine.Input.anyKeyDown&&canPressKey)
		{
			// This returns before canPressKey is cleared, so in online mode the flag stays set.
			if (SaveManager.OnlineMode)
			{
				// 多人联机模式下不打开普通存档界面
				return;
			}
			// Cleared first so that a single press opens only one panel.
			canPressKey=false;
			//如果没有存档
			if(SaveManager.IsAllSaveEmpty())
			{
				GetnamePanel.GetInstance().Open("main1",delegate (string inputName){
					//开始游戏
					OnStartGame(inputName);
				});
				GetComponent<AudioSource>().clip=audioClip;
				GetComponent<AudioSource>().Play();
			}
			else
			{
				SavePanel.GetInstance().Open();
			}
		}
	}
	
	/// <summary>
	/// Shows the given text in tipObj's first child for one second.
	/// </summary>
	IEnumerator TipCoroutine(string text)
	{
		tipObj.transform.GetChild(0).GetComponent<Text>().text=text;
		tipObj.gameObject.SetActive(true);
		yield return new WaitForSeconds(1f);
		tipObj.gameObject.SetActive(false);
	}
	
	//开始游戏
	public void OnStartGame(string inputName,int saveIndex=0)
	{
		UnityEngine.Debug.Log("[Title] OnStartGame 开始 inputName="+inputName);
		//创建存档
		SaveManager.New(saveIndex);
		SavePlayer sp=SaveManager.GetSavePlayer();
		// Later code indexes this list, so the order matters: 0 wenshi, 1 jipu, 2 jiuhuche, 3
		// meikawa.
		sp.tanks.Add(new TankStat("tank_wenshi",false));
		sp.tanks.Add(new TankStat("tank_jipu",false));
		sp.tanks.Add(new TankStat("tank_jiuhuche",false));
		sp.tanks.Add(new TankStat("tank_meikawa",false));
		sp.calls.Add("call_0001");
		sp.nameDic.Add("main1",inputName);
		if(GameSetting.UNLOCK_INIT_DATA)
		{//自测阶段
			sp.actors.Add(new ActorStat("main1",30));
			sp.gold+=20000;
			//坦克
			sp.tanks[0].locId="拉多车库";
			sp.tanks[0].locX=-3.5f;
			sp.tanks[0].locY=2.5f;
			sp.tanks[0].directionRecord="Right";
			sp.tanks[1].locId="拉多车库";
			sp.tanks[1].locX=0.5f;
			sp.tanks[1].locY=2.5f;
			sp.tanks[1].directionRecord="Left";
		}
		else
		{
			sp.actors.Add(new ActorStat("main1",1));
			// Only tanks 0, 1 and 3 are initialised; index 2 keeps its constructor state.
			DataUtil.InitTankData(0,sp.tanks[0]);
			DataUtil.InitTankData(1,sp.tanks[1]);
			DataUtil.InitTankData(3,sp.tanks[3]);
		}
		sp.locId=GameSetting.START_POS_LOC;
		sp.locX=GameSetting.START_POS_X;
		sp.locY=GameSetting.START_POS_Y;
		UnityEngine.SceneManagement.SceneManager.LoadScene(SceneID.Game);
	}
}
