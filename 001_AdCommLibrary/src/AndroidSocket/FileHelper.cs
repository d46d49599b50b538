using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AdCommLibrary.AndroidSocket
{
    public sealed class FileHelper
    {
        public static string GetUniqueFileName(string path, string filename)
        {
            if (!File.Exists(Path.Combine(path, filename)))
            {
                return filename;
            }
            var ext = Path.GetExtension(filename);
            var name = Path.GetFileNameWithoutExtension(filename);
            
            if (name.Contains("(") && name[name.Length - 1] == ')')
            {
                var end = name.LastIndexOf("(");
                name = name.Substring(0, end);
            }
            //遍历目录文件然后修改名字
            DirectoryInfo folder = new DirectoryInfo(path);
            FileInfo[] files = folder.GetFiles();
            
            List<string> list = new List<string>();
            foreach (FileInfo file in files)//遍历文件
            {
                if (file.Name.Contains(name))
                {
                    list.Add(file.Name);
                }
            }
    
            var copyNumber = 1;
            string modifyPath = "";
            while (true)
            {
                if (string.IsNullOrEmpty(ext))
                {
                    modifyPath = name + "(" + copyNumber + ")";
                }
                else
                {
                    modifyPath = name + "(" + copyNumber + ")" + ext;
                }
                var results = list.Where(t => t.Equals(modifyPath));
                if (results == null || results.Count() == 0)
                {
                    break;
                }
                copyNumber++;
            }
            
            return modifyPath;
        }

        /// <summary>
        /// 检查从设备中提取的文件是否可用,
        /// </summary>
        /// <param name="jsonBytes">json字节</param>
        /// <param name="fileInfoData">文件信息数据</param>
        /// <returns></returns>
        public static bool IsAvailableFileInDevice(byte[] jsonBytes, Model.FileInfoData fileInfoData)
        {
            //如果jsonBytes为空，表示文件传输时受到阻碍
            if (jsonBytes == null || jsonBytes.Length ==0)
            {
                return false;
            }
            try 
	        {	        
		        var fileInfoItem = JsonConvert.DeserializeObject<Model.FileInfoData>(Encoding.UTF8.GetString(jsonBytes));
                fileInfoData.code = fileInfoItem.code;
                fileInfoData.fileLen = fileInfoItem.fileLen;
                
                if (fileInfoData.code.Equals("0008"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
	        }
	        catch (Exception)
	        {
        		return false;
	        }
        }
    }
}
