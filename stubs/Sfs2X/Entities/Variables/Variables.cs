// Stand-in for the SmartFox 2X client (Sfs2X): user and room variables (a name and a typed value).
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
    public interface UserVariable
    {
        string Name { get; }
        SFSDataType Type { get; }
        object Value { get; }
        bool IsNull();
        bool GetBoolValue();
        int GetIntValue();
        double GetDoubleValue();
        string GetStringValue();
        ISFSObject GetSFSObjectValue();
        ISFSArray GetSFSArrayValue();
    }

    public interface RoomVariable : UserVariable
    {
    }

    /// <summary>
    /// A getter for another type than the stored one throws InvalidCastException; a null value
    /// gives the type's default.
    /// </summary>
    public class SFSUserVariable : UserVariable
    {
        private readonly SFSDataWrapper data;

        internal SFSUserVariable(string name, SFSDataWrapper data)
        {
            Name = name;
            this.data = data;
        }

        public string Name { get; private set; }

        public SFSDataType Type
        {
            get { return data.Type; }
        }

        public object Value
        {
            get { return data.Data; }
        }

        public bool IsNull()
        {
            return data.Type == SFSDataType.NULL;
        }

        public bool GetBoolValue() { return data.Get<bool>(SFSDataType.BOOL, Name); }
        public int GetIntValue() { return data.Get<int>(SFSDataType.INT, Name); }
        public double GetDoubleValue() { return data.Get<double>(SFSDataType.DOUBLE, Name); }
        public string GetStringValue() { return data.Get<string>(SFSDataType.UTF_STRING, Name); }
        public ISFSObject GetSFSObjectValue() { return data.Get<ISFSObject>(SFSDataType.SFS_OBJECT, Name); }
        public ISFSArray GetSFSArrayValue() { return data.Get<ISFSArray>(SFSDataType.SFS_ARRAY, Name); }

        public override string ToString()
        {
            return string.Format("[Variable: {0}, type: {1}, value: {2}]", Name, Type, Value);
        }
    }

    public class SFSRoomVariable : SFSUserVariable, RoomVariable
    {
        internal SFSRoomVariable(string name, SFSDataWrapper data) : base(name, data)
        {
        }
    }
}
