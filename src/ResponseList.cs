/*
 * A list pairing each Response subclass result of type T with a Rect, built by copying an existing
 * list.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;

namespace RalsaNo.ViMo
{
    public class ResponseList<T> : List<Tuple<Rect, T>> where T : Response
    {
        public ResponseList(List<Tuple<Rect, T>> collection) : base(collection)
        {
        }

       
    }
}
