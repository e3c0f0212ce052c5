/*
 * Builds the text of an nginx configuration that serves a disk directory over HTTP on a given
 * port. getnginxsetting writes a fixed http block with one server that maps / to root and adds one
 * location per alias entry, converting backslashes in paths to forward slashes. The remaining
 * lines are commented-out defaults that nginx ignores. The result is returned as a string; nothing
 * is written to disk here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common;
namespace Cloud.IISServices
{
    /// <summary>
    /// Holds only the static config builder and keeps no state.
    /// </summary>
    public class nginx
    {
        #region 获取nginx配置文件
        /// <summary>
        /// 获取nginx配置文件
        /// </summary>
        /// <param name="port">端口</param>
        /// <param name="root">磁盘根目录</param>
        /// <param name="alias">磁盘浏览别名</param>
        /// <returns></returns>
        public static string getnginxsetting(string port, string root, Dictionary<string, string> alias)
        {
            // Lines are appended in file order, so the braces opened for events, http and server
            // must stay balanced with the closing lines further down.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("#user  nobody;");
            sb.AppendLine("worker_processes  1;");
            sb.AppendLine("");
            sb.AppendLine("#error_log  logs/error.log;");
            sb.AppendLine("#error_log  logs/error.log  notice;");
            sb.AppendLine("#error_log  logs/error.log  info;");
            sb.AppendLine("");
            sb.AppendLine("#pid        logs/nginx.pid;");
            sb.AppendLine("");
            sb.AppendLine("");
            sb.AppendLine("events {");
            // With a single worker process, this caps open connections for the whole server at
            // 1024.
            sb.AppendLine("    worker_connections  1024;");
            sb.AppendLine("}");
            sb.AppendLine("");
            sb.AppendLine("");
            sb.AppendLine("http {");
            // mime.types is resolved relative to nginx's configuration directory; file types it
            // does not list fall back to application/octet-stream.
            sb.AppendLine("    include       mime.types;");
            sb.AppendLine("    default_type  application/octet-stream;");
            sb.AppendLine("");
            sb.AppendLine("\t #autoindex on;#自动显示目录");
            sb.AppendLine("\t #autoindex_exact_size on;");
            sb.AppendLine("\t #autoindex_localtime off;");
            sb.AppendLine("    #log_format  main  '$remote_addr - $remote_user [$time_local] \"$request\" '");
            sb.AppendLine("    #                  '$status $body_bytes_sent \"$http_referer\" '");
            sb.AppendLine("    #                  '\"$http_user_agent\" \"$http_x_forwarded_for\"';");
            sb.AppendLine("");
            sb.AppendLine("    #access_log  logs/access.log  main;");
            sb.AppendLine("");
            sb.AppendLine("    sendfile        on;");
            sb.AppendLine("    #tcp_nopush     on;");
            sb.AppendLine("");
            sb.AppendLine("    #keepalive_timeout  0;");
            sb.AppendLine("    keepalive_timeout  65;");
            sb.AppendLine("");
            sb.AppendLine("    #gzip  on;");
            sb.AppendLine("");
            sb.AppendLine("    server {");
            // port is inserted verbatim with no check, so it must already be a valid listen value
            // such as 8080.
            sb.AppendLine(string.Format("        listen       {0};", port));
            sb.AppendLine("        server_name  localhost;");
            sb.AppendLine("");
            sb.AppendLine("        #charset koi8-r;");
            sb.AppendLine("");
            sb.AppendLine("        #access_log  logs/host.access.log  main;");
            sb.AppendLine("");
            sb.AppendLine("        location / {");
            // Backslashes become forward slashes, e.g. D:\media is written as D:/media.
            sb.AppendLine(string.Format("            root   {0};", root.Replace("\\", "/")));
            sb.AppendLine("        #   index  index.html index.htm;");
            sb.AppendLine("        }");
            // A null or empty alias map yields only the root location.
            if (alias != null && alias.Keys.Count > 0)
            {
                foreach (string key in alias.Keys)
                {
                    sb.AppendLine("");
                    // The opening brace is passed as a format argument because a literal { in the
                    // format string would need escaping as {{. Example: key music gives location
                    // /music/ {.
                    sb.AppendLine(string.Format("        location /{0}/ {1}", key, "{"));
                    // Alias paths get the same slash conversion as root; keys and values are
                    // inserted unquoted, so they should hold no spaces or semicolons, and
                    // dictionary order sets location order.
                    sb.AppendLine(string.Format("            alias {0};", alias[key].Replace("\\", "/")));
                    sb.AppendLine("        }");
                }
            }
            // Everything from here to the closing server brace is commented out and only kept as
            // reference text in the file.
            sb.AppendLine("        #error_page  404              /404.html;");
            sb.AppendLine("        # redirect server error pages to the static page /50x.html");
            sb.AppendLine("        #");
            sb.AppendLine("        #error_page   500 502 503 504  /50x.html;");
            sb.AppendLine("        #location = /50x.html {");
            sb.AppendLine("        #    root   html;");
            sb.AppendLine("        #}");
            sb.AppendLine("        # proxy the PHP scripts to Apache listening on 127.0.0.1:80");
            sb.AppendLine("        #");
            sb.AppendLine("        #location ~ \\.php$ {");
            sb.AppendLine("        #    proxy_pass   http://127.0.0.1;");
            sb.AppendLine("        #}");
            sb.AppendLine("        # pass the PHP scripts to FastCGI server listening on 127.0.0.1:9000");
            sb.AppendLine("        #");
            sb.AppendLine("        #location ~ \\.php$ {");
            sb.AppendLine("        #    root           html;");
            sb.AppendLine("        #    fastcgi_pass   127.0.0.1:9000;");
            sb.AppendLine("        #    fastcgi_index  index.php;");
            sb.AppendLine("        #    fastcgi_param  SCRIPT_FILENAME  /scripts$fastcgi_script_name;");
            sb.AppendLine("        #    include        fastcgi_params;");
            sb.AppendLine("        #}");
            sb.AppendLine("        # deny access to .htaccess files, if Apache's document root");
            sb.AppendLine("        # concurs with nginx's one");
            sb.AppendLine("        #");
            sb.AppendLine("        #location ~ /\\.ht {");
            sb.AppendLine("        #    deny  all;");
            sb.AppendLine("        #}");
            // Closes the server block; the lines after it stay inside http but are all commented
            // out.
            sb.AppendLine("        }");
            sb.AppendLine("        # another virtual host using mix of IP-, name-, and port-based configuration");
            sb.AppendLine("        #");
            sb.AppendLine("        #server {");
            sb.AppendLine("        #    listen       8000;");
            sb.AppendLine("        #    listen       somename:8080;");
            sb.AppendLine("        #    server_name  somename  alias  another.alias;");
            sb.AppendLine("");
            sb.AppendLine("        #    location / {");
            sb.AppendLine("        #        root   html;");
            sb.AppendLine("        #        index  index.html index.htm;");
            sb.AppendLine("        #    }");
            sb.AppendLine("        #}");
            sb.AppendLine("");
            sb.AppendLine("");
            sb.AppendLine("        # HTTPS server");
            sb.AppendLine("        #");
            sb.AppendLine("        #server {");
            sb.AppendLine("        #    listen       443 ssl;");
            sb.AppendLine("        #    server_name  localhost;");
            sb.AppendLine("");
            sb.AppendLine("        #    ssl_certificate      cert.pem;");
            sb.AppendLine("        #    ssl_certificate_key  cert.key;");
            sb.AppendLine("");
            sb.AppendLine("        #    ssl_session_cache    shared:SSL:1m;");
            sb.AppendLine("        #    ssl_session_timeout  5m;");
            sb.AppendLine("");
            sb.AppendLine("        #    ssl_ciphers  HIGH:!aNULL:!MD5;");
            sb.AppendLine("        #    ssl_prefer_server_ciphers  on;");
            sb.AppendLine("");
            sb.AppendLine("        #    location / {");
            sb.AppendLine("        #        root   html;");
            sb.AppendLine("        #        index  index.html index.htm;");
            sb.AppendLine("        #    }");
            sb.AppendLine("        #}");
            // Closes the http block opened above; AppendLine leaves the result ending with a
            // newline.
            sb.AppendLine("    }");
            return sb.ToString();
        }
        #endregion
    }
}
