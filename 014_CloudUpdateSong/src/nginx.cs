/*
 * Produces the complete text of an nginx configuration file: one worker process and an http block
 * with a single server listening on the given port. That server has a root location, one alias
 * location per dictionary entry, and the stock commented-out samples. Nothing is written to disk;
 * the caller gets the string. Windows backslashes in paths are turned into forward slashes before
 * they are inserted.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Cloud.UpdateSong
{
    public class nginx
    {
        /// <summary>
        /// port is inserted as text without checks, root must not be null because Replace is called
        /// on it, and alias maps URL prefixes to directories; a null or empty alias adds no extra
        /// locations.
        /// </summary>
        public static string getnginxsetting(string port, string root, Dictionary<string,string> alias)
        {
            StringBuilder builder = new StringBuilder();
            // Lines starting with # are nginx comments, copied verbatim so the output keeps the
            // layout of nginx's stock configuration.
            builder.AppendLine("#user  nobody;");
            builder.AppendLine("worker_processes  1;");
            builder.AppendLine("");
            builder.AppendLine("#error_log  logs/error.log;");
            builder.AppendLine("#error_log  logs/error.log  notice;");
            builder.AppendLine("#error_log  logs/error.log  info;");
            builder.AppendLine("");
            builder.AppendLine("#pid        logs/nginx.pid;");
            builder.AppendLine("");
            builder.AppendLine("");
            // The events block caps each worker at 1024 simultaneous connections.
            builder.AppendLine("events {");
            builder.AppendLine("    worker_connections  1024;");
            builder.AppendLine("}");
            builder.AppendLine("");
            builder.AppendLine("");
            builder.AppendLine("http {");
            // Files whose type mime.types does not list are served as application/octet-stream.
            builder.AppendLine("    include       mime.types;");
            builder.AppendLine("    default_type  application/octet-stream;");
            builder.AppendLine("");
            builder.AppendLine("\t #autoindex on;#自动显示目录");
            builder.AppendLine("\t #autoindex_exact_size on;");
            builder.AppendLine("\t #autoindex_localtime off;");
            builder.AppendLine("    #log_format  main  '$remote_addr - $remote_user [$time_local] \"$request\" '");
            builder.AppendLine("    #                  '$status $body_bytes_sent \"$http_referer\" '");
            builder.AppendLine("    #                  '\"$http_user_agent\" \"$http_x_forwarded_for\"';");
            builder.AppendLine("");
            builder.AppendLine("    #access_log  logs/access.log  main;");
            builder.AppendLine("");
            // sendfile lets nginx pass file data to the kernel directly instead of copying it
            // through user space.
            builder.AppendLine("    sendfile        on;");
            builder.AppendLine("    #tcp_nopush     on;");
            builder.AppendLine("");
            builder.AppendLine("    #keepalive_timeout  0;");
            // Idle client connections stay open for 65 seconds.
            builder.AppendLine("    keepalive_timeout  65;");
            builder.AppendLine("");
            builder.AppendLine("    #gzip  on;");
            builder.AppendLine("");
            builder.AppendLine("    server {");
            // For port "8080" this line reads listen       8080;.
            builder.AppendLine(string.Format("        listen       {0};", port));
            builder.AppendLine("        server_name  localhost;");
            builder.AppendLine("");
            builder.AppendLine("        #charset koi8-r;");
            builder.AppendLine("");
            builder.AppendLine("        #access_log  logs/host.access.log  main;");
            builder.AppendLine("");
            builder.AppendLine("        location / {");
            // For root D:\songs the line becomes root   D:/songs;.
            builder.AppendLine(string.Format("            root   {0};",root.Replace("\\","/")));
            builder.AppendLine("        #   index  index.html index.htm;");
            builder.AppendLine("        }");

            // Alias locations go inside the server block, after location /, in the dictionary's
            // enumeration order.
            if(alias!=null&&alias.Keys.Count>0)
            {
                foreach(string k in alias.Keys)
                {
                    builder.AppendLine("");
                    // The brace is passed as the {1} argument because a literal { in the format
                    // string would need escaping as {{; for key music the line is location /music/
                    // {.
                    builder.AppendLine(string.Format("        location /{0}/ {1}",k,"{"));
                    // With value E:\mv this gives alias E:/mv;, and nginx appends the part of the
                    // request URI after /music/ to that path.
                    builder.AppendLine(string.Format("            alias {0};", alias[k].Replace("\\", "/")));
                    builder.AppendLine("        }");
                }
            }
            // The remaining server-level samples stay commented out, so the only active directives
            // are listen, server_name and the locations.
            builder.AppendLine("        #error_page  404              /404.html;");
            builder.AppendLine("        # redirect server error pages to the static page /50x.html");
            builder.AppendLine("        #");
            builder.AppendLine("        #error_page   500 502 503 504  /50x.html;");
            builder.AppendLine("        #location = /50x.html {");
            builder.AppendLine("        #    root   html;");
            builder.AppendLine("        #}");
            builder.AppendLine("        # proxy the PHP scripts to Apache listening on 127.0.0.1:80");
            builder.AppendLine("        #");
            builder.AppendLine("        #location ~ \\.php$ {");
            builder.AppendLine("        #    proxy_pass   http://127.0.0.1;");
            builder.AppendLine("        #}");
            builder.AppendLine("        # pass the PHP scripts to FastCGI server listening on 127.0.0.1:9000");
            builder.AppendLine("        #");
            builder.AppendLine("        #location ~ \\.php$ {");
            builder.AppendLine("        #    root           html;");
            builder.AppendLine("        #    fastcgi_pass   127.0.0.1:9000;");
            builder.AppendLine("        #    fastcgi_index  index.php;");
            builder.AppendLine("        #    fastcgi_param  SCRIPT_FILENAME  /scripts$fastcgi_script_name;");
            builder.AppendLine("        #    include        fastcgi_params;");
            builder.AppendLine("        #}");
            builder.AppendLine("        # deny access to .htaccess files, if Apache's document root");
            builder.AppendLine("        # concurs with nginx's one");
            builder.AppendLine("        #");
            builder.AppendLine("        #location ~ /\\.ht {");
            builder.AppendLine("        #    deny  all;");
            builder.AppendLine("        #}");
            // This brace ends the server block; everything up to the final brace sits at http
            // level.
            builder.AppendLine("        }");
            // The commented sample virtual host and HTTPS server are kept for reference and have
            // no effect.
            builder.AppendLine("        # another virtual host using mix of IP-, name-, and port-based configuration");
            builder.AppendLine("        #");
            builder.AppendLine("        #server {");
            builder.AppendLine("        #    listen       8000;");
            builder.AppendLine("        #    listen       somename:8080;");
            builder.AppendLine("        #    server_name  somename  alias  another.alias;");
            builder.AppendLine("");
            builder.AppendLine("        #    location / {");
            builder.AppendLine("        #        root   html;");
            builder.AppendLine("        #        index  index.html index.htm;");
            builder.AppendLine("        #    }");
            builder.AppendLine("        #}");
            builder.AppendLine("");
            builder.AppendLine("");
            builder.AppendLine("        # HTTPS server");
            builder.AppendLine("        #");
            builder.AppendLine("        #server {");
            builder.AppendLine("        #    listen       443 ssl;");
            builder.AppendLine("        #    server_name  localhost;");
            builder.AppendLine("");
            builder.AppendLine("        #    ssl_certificate      cert.pem;");
            builder.AppendLine("        #    ssl_certificate_key  cert.key;");
            builder.AppendLine("");
            builder.AppendLine("        #    ssl_session_cache    shared:SSL:1m;");
            builder.AppendLine("        #    ssl_session_timeout  5m;");
            builder.AppendLine("");
            builder.AppendLine("        #    ssl_ciphers  HIGH:!aNULL:!MD5;");
            builder.AppendLine("        #    ssl_prefer_server_ciphers  on;");
            builder.AppendLine("");
            builder.AppendLine("        #    location / {");
            builder.AppendLine("        #        root   html;");
            builder.AppendLine("        #        index  index.html index.htm;");
            builder.AppendLine("        #    }");
            builder.AppendLine("        #}");
            // Closes the http block; the generated text ends here.
            builder.AppendLine("    }");

            return builder.ToString();
        }
    }
}
