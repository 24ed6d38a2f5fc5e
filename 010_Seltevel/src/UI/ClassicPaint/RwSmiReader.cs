/*
 * Reads a SAMI caption file in EUC-KR and turns its SYNC blocks into a list of MySMI entries. Each
 * entry holds a start value, a class name and cleaned text. OpenSMI checks the header, skips to
 * the BODY tag and then walks the lines. A caption may sit on one line or span several lines.
 * Reading stops at the closing BODY tag, at the end of the file or at the first line that does not
 * begin with '<'. MySMI's constructor turns line breaks and spaces into plain characters and
 * strips the remaining tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Seltevel
{
    /// <summary>
    /// A single caption: the Start number, the Class value from the P tag, and the text after
    /// Convertstring has cleaned it.
    /// </summary>
    [Serializable]
    class MySMI
    {
        public int mSync_Start { get; private set; } //시작 시간
        public string mClass_Name { get; private set; } //화자 정보
        public string mContext { get; private set; } //대사정보

        public MySMI(int start, string name, string text)
        {
            mSync_Start = start;
            mClass_Name = name;
            mContext = Convertstring(text);
        }
        /// <summary>
        /// First replaces &lt;br&gt; with a newline and &amp;nbsp; with a space, then removes each
        /// &lt;...&gt; span. For example, "&lt;font color=red&gt;Hi&lt;/font&gt;&lt;br&gt;there"
        /// becomes "Hi\nthere".
        /// </summary>
        string Convertstring(string str)
        {
            StringBuilder cs_str = new StringBuilder(str);
            cs_str.Replace("<br>", "\n");
            cs_str.Replace("&nbsp;", " ");
            str = cs_str.ToString();
  

            // When the text starts with "{", the first six characters are removed, because IndexOf
            // returns 0 here.
            if (str.StartsWith("{"))
            {
                int index = str.IndexOf("{");
                str = str.Remove(index, 6);
            }
            int start = 0;
            int end = 0;
            try
            {
                // Each pass removes the first '<' through the first '>' in the string. If the
                // first '>' comes before the first '<', or no '>' exists, Remove throws, the catch
                // swallows it, and the text is returned as processed so far.
                while ((start = str.IndexOf("<")) != -1)
                {
                    start = str.IndexOf("<");
                    end = str.IndexOf(">");
                    str = str.Remove(start, end - start + 1);
                }
            }
            catch (Exception)
            {
            }


            return str;

        }
    }

    static class RwSmiReader
    {
        const string TAG = "RwSmiReader";
        /// <summary>
        /// Returns an empty list when the first line is not exactly "&lt;SAMI&gt;". Otherwise it
        /// returns the entries in file order.
        /// </summary>
        public static List<MySMI> OpenSMI(string src)
        {
            List<MySMI> list = new List<MySMI>();
            StreamReader sr = new StreamReader(src, Encoding.GetEncoding("euc-kr"));
            string str = null;
            str = sr.ReadLine();

            //파일의 body 시점까지 읽기
            if (str == null || !(str.Equals("<SAMI>")))
            {
                SLog.Error(TAG, "This is not .smi File!!");
                sr.Close();
                return list;
            }

            list.Clear();


            // Lines up to and including "<BODY>" are skipped. If no such line exists, str ends up
            // null, the main loop never runs, and an empty list is returned.
            while ((str = sr.ReadLine()) != null)
            {
                if (str.Equals("<BODY>"))
                    break;
            }

            int start=0, end=0;
            bool stopReadFlag = false;
            string[] sync_cm = new string[2]; //시작과 ">"기호를 지우기 위해 두개로 쪼갬
            string[] start_time = new string[2]; //화자와 시작 시간을 분리하는 변수
            string[] class_name = new string[2]; //화자이름 분리
            StringBuilder sb_text = new StringBuilder();
            string textStr=null;


            while (!string.IsNullOrEmpty(str))
            {
                // stopReadFlag is set after a multi-line caption, which has already read the next
                // SYNC line into str. That line is processed here instead of being skipped over by
                // another ReadLine.
                if (!stopReadFlag)
                {
                    str = sr.ReadLine();

                    // Blank lines are skipped so that str[0] below always exists.
                    while(str != null && str.Length == 0)
                    {
                        str = sr.ReadLine();
                    }
                   
                    
                }
                else
                {
                    stopReadFlag = false;
                }



                if (str == null || str.Contains(("</BODY>")))
                {
                    break;
                }


                if (str[0].Equals('<'))
                {
                    if (!str.Contains("<!--")) //주석처리된 문장 넘기기
                    {

                        // For "<SYNC Start=1000><P Class=KRCC>Hi", sync_cm[0] becomes "SYNC
                        // Start=1000" and sync_cm[1] becomes "P Class=KRCC". Splitting on '=' then
                        // gives "1000" and "KRCC" at index 1. A Start value that is not a number
                        // makes int.Parse throw out of OpenSMI.
                        end = str.IndexOf('>'); //내용중 앞쪽 > 기호 위치 저장
                        sync_cm[0] = str.Substring(1, end - 1);
                        sync_cm[1] = str.Substring(end + 2);

                        start = sync_cm[1].IndexOf('>'); //뒤에 있는 >기호 처리
                        sync_cm[1] = sync_cm[1].Remove(start);


                        start_time = sync_cm[0].Split('='); //시작시간만 분리

                        class_name = sync_cm[1].Split('='); //화자 분리

                        // The text begins just past the second '>'. That is the first '>' (end),
                        // plus the skipped "><" pair, plus the offset of the second '>' (start),
                        // plus one. For the example above, the text is "Hi".
                        textStr = str.Substring(end + start + 3);





                        // A line ending in "</font>", or in anything other than '>', is a whole
                        // caption, and the text after the tags is used.
                        if (str.EndsWith("</font>")) //대사가 한줄일때
                        {
                            list.Add(new MySMI(int.Parse(start_time[1]), class_name[1], textStr));
                        }
                        else if (str.EndsWith(">")) //대사가 멀티인경우
                        {

                            // When the SYNC line ends in '>', the caption text is on the following
                            // lines. Any text after the tags on the SYNC line itself is not
                            // included.
                            str = sr.ReadLine();
                            sb_text.Append(str);



                            while (true)
                            {
                                // Lines are joined without separators until the next SYNC line,
                                // the closing BODY line or the end of the file. The line that
                                // stopped the loop stays in str.
                                if ((str = sr.ReadLine()) == null || str.Contains("<SYNC") || str.Contains("</BODY>"))
                                {
                                    break;
                                }
                                sb_text.Append(str);

                            }
                            list.Add(new MySMI(int.Parse(start_time[1]), class_name[1], sb_text.ToString()));

                            sb_text = new StringBuilder();
                            // Resetting the builder above keeps the text of one caption from
                            // leaking into the next.
                            stopReadFlag = true; //읽은 한줄 넘기지 않게

                        }
                        else //한줄끝에 </font>가 없는 경우
                        {
                            list.Add(new MySMI(int.Parse(start_time[1]), class_name[1], textStr));
                        }

                    }

                }
                else //맨 앞에 스페이스 들어간 것
                {
                    // A line that does not start with '<', such as one with a leading space, ends
                    // parsing and returns what was collected.
                    sr.Close();
                    return list;
                }
            }
                sr.Close();
                return list;
        }
    }
}
