/*
 * Names remoting commands as implicit ordinals from zero: cmd_SetValue is 0 and cmd_AutoXX is 9.
 */
namespace Remoting
{
    public enum RemotingCMD
    {
        // 以下命令服务器配合PC端实现。如果修改了服务器的代码，注意同步修改PC端
        cmd_SetValue,
        cmd_GetValue,
        cmd_Discover,
        cmd_TestDPRam,
        cmd_StartScanningWinSock,
        cmd_SendSoftKey,
        cmd_Update,
        // 恢复出厂设置1:6，参数表DpramFlags清除。可能还有其他操作。
        cmd_RestoreDatabase,
        cmd_Survey,
        /// <summary>
        /// New members appended after this one leave every existing ordinal unchanged.
        /// </summary>
        cmd_AutoXX
    }
}
