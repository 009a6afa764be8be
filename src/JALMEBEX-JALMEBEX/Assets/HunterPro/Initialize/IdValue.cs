using UnityEngine;

/// <summary>
/// A serializable pairing of a string id with an integer value.
/// </summary>
[System.Serializable]
public class IdValue
{
    public string id;
    public int value;

    public IdValue()
    {
    }

    public IdValue(string id, int value)
    {
        this.id = id;
        this.value = value;
    }
}
