using System;

namespace ChartDirector
{
    /// <summary>
    /// Represents a chart image together with its view settings. 
    /// </summary>
    [Serializable]
    public class WebImage
    {
        internal void ApplyQuery(String s)
        {
            int i1;
            for(int i0 = 0; i0 < s.Length - 2; i0 = i1 + 1)
            {
                int i2 = s.IndexOf('=', i0);
                i1 = s.IndexOf('&', i2);
                if(i1 == -1)
                    i1 = s.Length;
                int i3 = Int32.Parse(s.Substring(i2 + 1, i1 - i2 - 1));
                switch(s[i0])
                {
                case 'h':
                    height = i3;
                    break;

                case 'v':
                    switch(s[i0 + 1])
                    {
                    case 'l':
                        ViewLeft = i3;
                        break;

                    case 't':
                        ViewTop = i3;
                        break;

                    case 'w':
                        ViewWidth = i3;
                        break;

                    case 'h':
                        ViewHeight = i3;
                        break;
                    }
                    break;

                case 'w':
                    width = i3;
                    break;
                }
            }
        }

        /// <summary>
        /// A byte array containing the raw image bytes.
        /// </summary>
        public byte[] image;

        /// <summary>
        /// The width of the image in pixels.
        /// </summary>
        public int width;     

        /// <summary>
        /// The height of the image in pixels.
        /// </summary>
        public int height;

        /// <summary>
        /// The timestamp of the image creation time.
        /// </summary>
        public long timeStamp;  

        /// <summary>
        /// An ID that identifies the image.
        /// </summary>
        public string id;        

        //
        // Internal members that are used in the screen coordinate translation code
        //
        internal int ViewLeft, ViewTop, ViewWidth, ViewHeight;
    }
} 
