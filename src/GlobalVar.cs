/*
 * Holds static state that all screens share. MachineInfo keeps the role this PC got and the
 * two-byte command ID from the join reply, which Helper compares against received frames.
 */
namespace GlobalVar
{
    /// <summary>
    /// このPCの情報。参加時に決まり、すべての画面で共有する
    /// </summary>
    public static class MachineInfo
    {
        // 役割
        public enum RoleID
        {
            PARENT,
            CHILD,
            CAPACITY_OVER
        }
        /// <summary>
        /// A static enum starts at its zero value, so until it is assigned this reads PARENT.
        /// </summary>
        public static RoleID roleID;
        // コマンドID（参加申込の応答の2バイト）
        public static byte[] commandID = new byte[2];
    }

    /// <summary>
    /// デバッグユニットの情報
    /// </summary>
    public static class DebugInfo
    {
        // IPアドレスの区間
        public enum IPAddrSection
        {
            ONE = 0,
            TWO = 1,
            THREE = 2,
            FOUR = 3
        }
    }
}
