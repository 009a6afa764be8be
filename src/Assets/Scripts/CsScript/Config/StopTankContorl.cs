/*
 * Component that stores only a tankId on its object; it has no behavior of its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class StopTankContorl : MonoBehaviour
{

    //人车停靠触发器
    public string tankId;

}
