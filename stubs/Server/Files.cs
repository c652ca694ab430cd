// Stand-in for the game's file bucket: serves stubs/Server/files/ (plus localization/en.json, the game's own
// src/Data/en.json, which the build places there) and an index.json computed from
// that folder at request time ({hash, size, files[{hash, file}]}, hash = lowercase hex SHA-1 of
// each file's UTF-8 text, as LogicFileDownloader compares it).
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    internal static class Files
    {
        /// <summary>The data folder: GameServer.FilesRoot, else files/ beside the binaries, else the source folder.</summary>
        public static string Root()
        {
            if (!string.IsNullOrEmpty(GameServer.FilesRoot)) return GameServer.FilesRoot;
            var beside = Path.Combine(AppContext.BaseDirectory, "files");
            if (Directory.Exists(Path.Combine(beside, "zees"))) return beside;
            return Path.Combine(SourceFolder(), "files");
        }

        static string SourceFolder([CallerFilePath] string file = "")
        {
            return Path.GetDirectoryName(file) ?? ".";
        }

        public static string Sha1Hex(string text)
        {
            using (var sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        public static object Index()
        {
            var root = Path.GetFullPath(Root());
            var files = Directory.Exists(root)
                ? Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                    .Select(f => Path.GetRelativePath(root, f).Replace('\\', '/'))
                    .Where(f => f != "index.json")
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .ToList()
                : new System.Collections.Generic.List<string>();
            long size = 0;
            var entries = files.Select(f =>
            {
                var full = Path.Combine(root, f);
                size += new FileInfo(full).Length;
                return new { hash = Sha1Hex(File.ReadAllText(full)), file = f };
            }).ToList();
            var all = Sha1Hex(string.Concat(entries.Select(e => e.hash)));
            return new { hash = all, size = (int)Math.Min(size, int.MaxValue), files = entries };
        }

        public static async Task Handle(HttpContext ctx)
        {
            var rel = ((ctx.Request.RouteValues["path"] as string) ?? "").Replace('\\', '/').TrimStart('/');
            if (rel == "index.json" || rel == "")
            {
                await J.Write(ctx, Reply.Ok(Index()));
                return;
            }
            var root = Path.GetFullPath(Root()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(root, rel));
            if (!full.StartsWith(root, StringComparison.Ordinal) || !File.Exists(full))
            {
                await J.Write(ctx, Reply.Err(404, "File not found"));
                return;
            }
            var bytes = await File.ReadAllBytesAsync(full);
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = full.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "application/json; charset=utf-8" : "application/octet-stream";
            ctx.Response.ContentLength = bytes.Length;
            await ctx.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
