/*
 * Treats two photo models as duplicates when their non-empty image URLs match, or, when both lack
 * an image URL, when their non-empty thumbnail URLs match.
 */
using System;
using System.Collections.Generic;
using AdCommLibrary.Model;

namespace AdCommLibrary.Communicate.Photo
{
    /// <summary>
    /// 多媒体管理器图片照片集合去重
    /// </summary>
    public class PhotoUrlComparer : IEqualityComparer<PhotoModel>
    {
        bool IEqualityComparer<PhotoModel>.Equals(PhotoModel x, PhotoModel y)
        {
            if (string.IsNullOrEmpty(x.imageurl) && string.IsNullOrEmpty(y.imageurl))
            {
                if (!string.IsNullOrEmpty(x.thmburl) && x.thmburl == y.thmburl)
                {
                    return true;
                }
                return false;
            }
            else if (!string.IsNullOrEmpty(x.imageurl) && x.imageurl == y.imageurl)
            {
                // On an image URL match, x takes y's thumbnail if it has none, so the kept item
                // can gain one.
                if (string.IsNullOrEmpty(x.thmburl) && !string.IsNullOrEmpty(y.thmburl))
                {
                    x.thmburl = y.thmburl;
                }
                return true;
            }
            return false;
        }
        int IEqualityComparer<PhotoModel>.GetHashCode(PhotoModel obj)
        {
            // Every photo hashes to 0, so hash-based callers compare each pair through Equals.
            return 0;
        }
    }
}
