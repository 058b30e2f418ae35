/*
 * Resolves the application folder and its subfolders and creates them at startup. It copies
 * imported files into a subfolder chosen by Tier, so stored paths can stay relative to the
 * application folder. ImportFile builds its result with ToRelativePath, and ResolvePath turns such
 * relative paths back into absolute ones. Failures in folder creation, copying and relativizing
 * are swallowed, and the method falls back to its input.
 */
using System;
using System.IO;
using App.Text;

namespace Carousel;

/// <summary>
/// 目录与文件管理服务。
/// 统一管理软件的数据库、音频、图片文件，
/// 确保文件与数据库均在软件目录内，便于转移。
/// </summary>
public static class PathResolver
{
    /// <summary>软件安装目录</summary>
    public static string AppDir => AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>数据库目录</summary>
    public static string DataDir => System.IO.Path.Combine(AppDir, StringTable.LookupString962());

    /// <summary>音频目录</summary>
    public static string WavDir => System.IO.Path.Combine(AppDir, StringTable.LookupString963());

    /// <summary>图片目录</summary>
    public static string ImgDir => System.IO.Path.Combine(AppDir, StringTable.LookupString964());

    /// <summary>姓名模式电话音频子目录</summary>
    public static string PhoDir => System.IO.Path.Combine(AppDir, StringTable.LookupString965());

    /// <summary>
    /// 确保所有必要目录存在。启动时调用。
    /// </summary>
    public static void EnsureDirectories()
    {
        // A folder that fails here stays missing; ImportFile tries again to create its own target
        // before copying.
        string[] dirs = { DataDir, WavDir, ImgDir, PhoDir };
        foreach (var dir in dirs)
        {
            try
            {
                if (!System.IO.Directory.Exists(dir))
                    System.IO.Directory.CreateDirectory(dir);
            }
            catch { /* 目录创建失败不阻塞启动 */ }
        }
    }

    /// <summary>
    /// 获取指定文件类型的目标目录
    /// </summary>
    private static string GetTargetDir(Tier kind)
    {
        // Any Tier value other than the three named falls back to the image folder.
        return kind switch
        {
            Tier.Basic => WavDir,
            Tier.Standard => ImgDir,
            Tier.Premium => PhoDir,
            _ => ImgDir,
        };
    }

    /// <summary>
    /// 将外部文件复制到软件标准目录，返回复制后的路径（软件目录内为相对路径）。
    /// 如果已在目标目录中则直接返回。
    /// </summary>
    /// <param name="sourcePath">源文件路径（可为相对路径）</param>
    /// <param name="kind">文件类型（决定目标子目录）</param>
    /// <returns>复制后的路径，复制失败返回原始路径</returns>
    public static string ImportFile(string sourcePath, Tier kind)
    {
        if (string.IsNullOrEmpty(sourcePath))
            return sourcePath;

        try
        {
            string targetDir = GetTargetDir(kind);
            if (!Directory.Exists(targetDir))
                Directory.CreateDirectory(targetDir);

            // 解析源文件完整路径
            string sourceFull = System.IO.Path.GetFullPath(sourcePath);

            // 已在目标目录中 → 直接返回相对路径
            if (string.Equals(System.IO.Path.GetDirectoryName(sourceFull), targetDir, StringComparison.OrdinalIgnoreCase))
                return ToRelativePath(sourceFull);

            // 取文件名，处理重名（追加序号）
            string fileName = System.IO.Path.GetFileName(sourcePath);
            // Name clashes get a suffix: if photo.png already exists in the target, the name
            // becomes baseName plus a table separator plus 1 plus the extension, then 2, and so
            // on. This stops at a free name or at the source file itself.
            string targetFull = System.IO.Path.Combine(targetDir, fileName);
            string baseName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            string ext = System.IO.Path.GetExtension(fileName);
            int counter = 1;
            while (File.Exists(targetFull) && !string.Equals(System.IO.Path.GetFullPath(targetFull), sourceFull, StringComparison.OrdinalIgnoreCase))
            {
                targetFull = System.IO.Path.Combine(targetDir, $"{baseName}{StringTable.LookupString966()}{counter}{ext}");
                counter++;
            }

            // Skipped when the chosen target is the source file, so the file is not copied onto
            // itself; otherwise the loop has picked a name that was free when checked.
            if (!string.Equals(System.IO.Path.GetFullPath(targetFull), sourceFull, StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(sourcePath, targetFull, overwrite: true);
            }

            return ToRelativePath(targetFull);
        }
        catch
        {
            // 复制失败 → 不阻塞业务，返回原路径
            return sourcePath;
        }
    }

    /// <summary>
    /// 将绝对路径转换为相对路径（相对于软件目录）。
    /// 如果路径不在软件目录内则返回原始绝对路径。
    /// </summary>
    public static string ToRelativePath(string absolutePath)
    {
        try
        {
            // Trimming and then re-adding one separator makes the prefix match whole folder names.
            // With an app folder named App, a file under a sibling folder named Apple does not
            // match and comes back unchanged.
            string appDir = AppDir.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            string prefix = appDir + System.IO.Path.DirectorySeparatorChar;

            string fullPath = System.IO.Path.GetFullPath(absolutePath);
            if (fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return fullPath.Substring(prefix.Length);
            }
        }
        catch { }
        return absolutePath;
    }

    /// <summary>
    /// 将相对路径解析为绝对路径（相对于软件目录）。
    /// 如果路径已经是绝对路径则直接返回。
    /// </summary>
    public static string ResolvePath(string relativePath)
    {
        if (string.IsNullOrEmpty(relativePath))
            return relativePath;

        // A relative path is combined with AppDir as is and not normalized, so segments such as ..
        // stay in the result.
        if (System.IO.Path.IsPathRooted(relativePath))
            return relativePath;

        return System.IO.Path.Combine(AppDir, relativePath);
    }
}
