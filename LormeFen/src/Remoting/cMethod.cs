/*
 * Message record serialized to XML for each request and reply; by default it asks for param_VER
 * with cmd_GetValue and an empty value.
 */
namespace Remoting
{
    public class cMethod
    {
        public bool bIsRapiCommand;
        public string strParamType = "param_VER";
        public object oValue = "";
        public RemotingCMD eReomtingCMD = RemotingCMD.cmd_GetValue;
        public bool bKeyValueFlag = false;

        public cMethod()
        {
        }
    }
}
