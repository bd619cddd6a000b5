/*
 * Name and password for logging in to vCloud; IsUserDefined tells which of the two account kinds
 * they are.
 */
namespace FISLib.Connect
{
    /// <summary>
    /// 登录vCloud的账号
    /// </summary>
    public class FISAccountInfo
    {
        public string Name { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// 是否为用户自定义账号，否则账号为加密狗ID（或无加密狗时的机器ID），密码由账号计算
        /// </summary>
        public bool IsUserDefined { get; set; }
    }
}
