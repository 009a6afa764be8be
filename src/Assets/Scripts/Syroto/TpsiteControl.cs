using UnityEngine;

public class TpsiteControl : MonoBehaviour
{
	public string locId;
	public string tpId;

	bool enable;
	void Awake()
	{
	}

	//开启/关闭
	public void SwithEnable(bool flag)
	{
		enable=flag;
		// Enabling works only through the Collider2D, which must be on this object.
		GetComponent<Collider2D>().enabled=enable;
	}
	
	// Update is called once per frame
	void Update()
	{

	}

}
