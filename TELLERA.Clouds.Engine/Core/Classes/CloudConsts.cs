// ReSharper disable once CheckNamespace
namespace TELLERA.Clouds.Engine.Core.Classes
{
    public static class CloudConsts
    {
        /// <summary>
        /// 4 * 1024 * 1024 = 4,194,304 bytes, exposed read-only through BufferSize.
        /// </summary>
        private const int BufferSizeConst = 4*1024*1024;

        private static string FullProductName
        {
            get { return "TELLERA SQL Backup"; }
        }

        /// <summary>
        /// Ends every attempts array below, so a consumer can stop at it instead of relying on the
        /// array length.
        /// </summary>
        public static int AttemptTerminator
        {
            get { return -1; }
        }

        /// <summary>
        /// Nine values then the terminator; with DebugMode set it returns the short list instead.
        /// Each get builds a new array, so a caller may change its copy without affecting others.
        /// </summary>
        public static int[] Attempts
        {
            get
            {
                if (DebugMode)
                {
                    return AttemptsShortList;
                }

                return new[]
                {
                    1000, 1000,
                    2000, 2000,
                    3000, 3000,
                    4000,
                    5000,
                    10000,
                    AttemptTerminator
                };
            }
        }

        public static int[] AttemptsShortList
        {
            get { return new[] {1000, 1000, AttemptTerminator}; }
        }

        /// <summary>
        /// GetAttempts(false) still yields the short list while DebugMode is on.
        /// </summary>
        public static int[] GetAttempts(bool useShortList)
        {
            return useShortList ? AttemptsShortList : Attempts;
        }

        /// <summary>
        /// Process-wide switch, read on every get of Attempts.
        /// </summary>
        public static bool DebugMode { get; set; }

        /// <summary>
        /// Text written into the local permission-test file by CloudFunx.CreateTestFileInTmp.
        /// </summary>
        public static string PermissiontestContent
        {
            get { return FullProductName + " permission test"; }
        }

        public static int[] OneAttempt
        {
            get
            {
                return new[]
                {
                    AttemptTerminator
                };
            }
        }

        public static int BufferSize
        {
            get { return BufferSizeConst; }
        }

        /// <summary>
        /// Characters that make CloudFunx.Join throw when they occur in either non-empty part.
        /// </summary>
        public static char[] IllegalChars =
        {
            '!', '@', '#', '$', '%', '^', '&', '*', '+', '=', '|', '<', '>', '?', '{', '}', '[', ']', '`'
        };
    }
}
