namespace ZalbeNo.Common
{
    /// <summary>
    /// lambda协议
    /// </summary>
    /// <param name="dataStr">输入参数</param>
    /// <returns></returns>
    public delegate string DataFun(string dataStr);
}
