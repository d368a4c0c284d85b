using System;
using System.Runtime.InteropServices;

/// <summary>
/// The GUID fixes the COM identity of this interface, so registered clients stop binding to it if
/// the GUID is changed.
/// </summary>
[Guid("EF578C0F-E895-49db-A094-DA38D9FAA30A")]
public interface ILormeFen
{
    // 客户端初始化
    [DispId(1)]
    Boolean Init();
    
    // 客户端停止连接 
    [DispId(2)]
    Boolean Stop();

    /// 查询支持的参数类型。参考《台车服务器通信说明V4.0.0.docx》
    [DispId(3)]
    Int32[] QuaryParameterTypes();

    /// 查询支持的参数名称
    [DispId(4)]
    String[] QuaryParameterNames();
    
    /// <summary>
    /// 修改指定参数的值
    /// </summary>
    /// <param name="strParam">参数名</param>
    /// <param name="strValue">值（字符串格式）</param>
    /// <returns>修改结果</returns>
    [DispId(5)]
    Boolean SetValue(String strParam, String strValue);

    /// <summary>
    /// 获取指定参数的值
    /// </summary>
    /// <param name="strParam">参数名</param>
    /// <param name="strValue">出参，对应参数的值</param>
    /// <returns>获取结果</returns>
    [DispId(6)]
    Boolean GetValue(String strParam, ref String strValue);

    /// <summary>
    /// 更新指定参数的值(修改待发送)
    /// </summary>
    /// <param name="strParam">参数名</param>
    /// <param name="strValue">值（字符串格式）</param>
    /// <returns>更新结果</returns>
    [DispId(7)]
    Boolean UpdateValue(String strParam, String strValue);


    /// <summary>
    /// 获取参数的值
    /// </summary>
    /// <param name="strParam">参数名</param>
    /// <param name="strValue">出参，对应参数的值</param>
    /// <returns>获取结果</returns>
    [DispId(8)]
    Boolean GetValue(String strParam, ref String strValue,Boolean bKeyValue);

    /// <summary>
    /// 发送按键到服务器
    /// </summary>
    /// <param name="strParam">传了一个IP地址，竟然没用。主要原因是这种配套方式不知道IP</param>
    /// <param name="nKey">按键值</param>
    [DispId(9)]
    Boolean SendSoftKey(String strParam, Int32 nKey);


    /// <summary>
    /// 启动扫描文件的接受
    /// </summary>
    [DispId(10)]
    Boolean StartScanning();

    /// <summary>
    /// 从设备复制
    /// </summary>
    [DispId(11)]
    Boolean CopyFromDevice();

    /// <summary>
    /// 启动AutoXX操作
    /// </summary>
    [DispId(12)]
    Boolean SendAutoXX(String strParam);
}
