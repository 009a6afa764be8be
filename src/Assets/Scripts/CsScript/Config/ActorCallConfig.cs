/*
 * Component that stores only a title id and the actor id it is limited to; it has no behavior of
 * its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class ActorCallConfig : MonoBehaviour
{
    //使用道具后的称号给到对应的角色上
    public string id;
    public string limitActorId;

}
