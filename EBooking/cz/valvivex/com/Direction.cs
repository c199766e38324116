namespace cz.valvivex.com
{
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContract(Name = "Direction", Namespace = "http://cz.valvivex.com/")]
    public enum Direction
    {
        [System.Runtime.Serialization.EnumMember]
        Next = 0,
        [System.Runtime.Serialization.EnumMember]
        Previous = 1,
    }
}
