/// <summary>
/// Pairs an id with a display name in two public fields.
/// </summary>
public class NameXmlData
    {
        public string id;
        public string name;

        public NameXmlData(string id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }
