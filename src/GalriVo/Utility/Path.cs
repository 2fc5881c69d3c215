using UnityEngine;

namespace GalriVo.Utility
{
    public class Path
    {
        /// <summary>
        /// 準備用 url 傳給 webview 控件的路徑，允許'不存在'的檔案
        /// </summary>
        /// <param name="path">路徑</param>
        /// <returns>可讀的路徑</returns>
        public static string ReadSystem(string path)
        {
            return (ToRead(System(path)));
        }

        public static string System(string path){
            return "jar:file://" + Application.dataPath + "!/assets/" + path;
        }

        /// <summary>
        /// 清除 url 前綴
        /// </summary>
        /// <param name="path">路徑</param>
        /// <returns>路徑</returns>
        public static string ToClean(string path)
        {
            string prefix = "file://";

            if (path.IndexOf(prefix) == 0)
            {
                path = path.Substring(prefix.Length);
            }

            return path;
        }

        /// <summary>
        /// 得到可讀的路徑
        /// </summary>
        /// <param name="path">路徑</param>
        /// <returns>可讀的路徑</returns>
        public static string ToRead(string path)
        {
            string prefix = "file://";
            path = ToClean(path);

            // Paths that are already http, https or jar URLs are returned as they are.
            if (path.IndexOf("http://") == 0)
            {
            }
            else if (path.IndexOf("https://") == 0)
            {
            }
            else if (path.IndexOf("jar:") == 0)
            {
            }
            else if (path.IndexOf(":/") == 1)
            {
                path = prefix + path;
            }
            else
            {
                path = prefix + path;
            }

            return path;
        }

        /// <summary>
        /// 得到可寫的路徑
        /// </summary>
        /// <param name="path">路徑</param>
        /// <returns>可寫的路徑</returns>
        public static string ToWrite(string path)
        {
            return ToClean(path);
        }

        public static string GetMD5( byte[] bytes )
        {
            global::System.Security.Cryptography.MD5 md5 = global::System.Security.Cryptography.MD5.Create();
            byte[] md5data = md5.ComputeHash ( bytes );
            return ToMD5String ( md5data );
        }

        public static string GetMD5(string path)
        {
            // Returns an empty string rather than throwing when the file is absent.
            if ( global::System.IO.File.Exists ( path ) == false )
            {
                return string.Empty;
            }

            global::System.IO.FileStream file = global::System.IO.File.OpenRead ( path );
            if ( file == null )
            {
                return string.Empty;
            }

            global::System.Security.Cryptography.MD5 md5 = global::System.Security.Cryptography.MD5.Create();
            byte[] md5data = md5.ComputeHash ( file );
            file.Close ( );
            return ToMD5String ( md5data );
        }

        public static string ToMD5String ( byte[] md5 )
        {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            for ( int i = 0; i < md5.Length; ++i )
            {
                // Each byte becomes two lowercase hex digits, e.g. 0x0A → '0a', so a 16-byte MD5
                // gives 32 characters.
                sb.Append ( md5[i].ToString ( "x2" ) );
            }
            return sb.ToString ( );
        }
    }
}
