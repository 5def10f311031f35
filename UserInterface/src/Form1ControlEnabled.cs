namespace UserInterface
{
    /// <summary>
    /// 控制form1控件是否可用
    /// </summary>
    public delegate void Form1ControlEnabled(bool Enable);
}
