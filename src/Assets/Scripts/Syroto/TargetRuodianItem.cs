/*
 * Blinks one of its first four children, picked by enableIndex, on a half-second toggle. At -1 all
 * four stay hidden.
 */
using UnityEngine;

public class TargetRuodianItem:MonoBehaviour
{
	internal int enableIndex=-1;	//-1禁用 0~3对应闪烁显示的子物体
	
	private bool show=false;
	private float timer=0;
	
	void FixedUpdate()
	{
		//显示
		timer+=Time.deltaTime;
		// Children are rewritten only at each flip, so a new enableIndex takes effect at the next
		// 0.5 s toggle.
		if(timer>=0.5f)
		{
			show=!show;
			timer=0;
			//显示/隐藏
			for(int i=0;i<4;++i)
			{
				if(i==enableIndex)
				{
					transform.GetChild(i).gameObject.SetActive(show);
				}
				else
				{
					transform.GetChild(i).gameObject.SetActive(false);
				}
			}
		}
	}
}
