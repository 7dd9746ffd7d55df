namespace HandPunchAdmin.Models
{
    /// <summary>
    /// One of the reader's access levels and its label.
    /// </summary>
    public class DeviceUserPrivilege
    {
        public DeviceUserPrivilege(int level, string name)
        {
            Level = level;
            Name = name;
        }

        public int Level { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
