using System;

namespace UserInterface
{
    /// <summary>
    /// 设置主界面的TopMost判断
    /// </summary>
    public delegate void SetMainFormTopMostHandle(Boolean topmost);
}
