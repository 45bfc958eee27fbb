/*
 * Turns a tagged, Shift_JIS-encoded COBOL listing into a PHP file. dd_set reads the '^'-tagged
 * lines that come before the procedure division header into shared tables, chiefly Hvar, which
 * maps each data item to a '|'-separated descriptor. pd_set loads the lines after that header into
 * Apro and joins "~<" ... ">~" continuations. open_read_parse registers section and paragraph
 * names, writes labels, rewrites "( )" subscripts into zero-based "[ ]" and "{ : }" reference
 * modification into substr(), and hands each line to CodeEmitter.proc_codegen. Output collects
 * through Fwrite in Hout, and Ftext writes the final file with the PHP frame, reindenting and
 * per-function global declarations; dd_set must run before open_read_parse, since subscript
 * conversion looks items up in Hvar.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

namespace cobtoc01
{
    /// <summary>
    /// Every member is static, so the tables and the fields that Hvarsh fills are shared by all
    /// methods and hold the state of one conversion at a time.
    /// </summary>
    public static class CobolSourceConverter
    {
          /// <summary>
          /// Set by dd_set from the "^+" tag line to the text after the two tag characters.
          /// </summary>
          static public string Pg_name;
          public static int LOG=0;//デバッグ

          /// <summary>
          /// Chooses the output route for Fwrite, Fread, Frewrite and Ftext: "file" goes through
          /// the work file Out_F_file, "hash" through Hout; with any other value Fwrite stores
          /// nothing and returns 0.
          /// </summary>
          static string Out_F="hash";  //file  or  hash
          /// <summary>
          /// 1 while Out_F_sw is open; Fwrite_f opens the writer on first use and Ftext_f closes it
          /// before reading the work file back.
          /// </summary>
          static int    Out_F_open=0;  //Fopen
          static string Out_F_file="cobtoc_work.txt"; //ワークfile

          static StreamWriter Out_F_sw;  //Fopen

          /// <summary>
          /// Maps an int output index, from 0 up to CodeEmitter.Pcnt minus one, to a generated text
          /// chunk; Fwrite_h appends entries and Frewrite can replace one in place.
          /// </summary>
          public static Hashtable Hout=new Hashtable();//出力格納
          /// <summary>
          /// Written by Ftext_h after every Hout entry, for indices 0 up to Hout3ix minus one.
          /// </summary>
          public static Hashtable Hout3=new Hashtable();//出力格納3
          public static int       Hout3ix=0;//出力格納3 idx
          public static Hashtable Hsele=new Hashtable();///SELECT別名
          public static Hashtable Hsele2=new Hashtable();///SELECT別名2
          /// <summary>
          /// Maps a data item name to its descriptor, a '|'-separated string that Hvarsh splits
          /// into Level, PictureClause and the other working fields; perl_var_val and
          /// perl_index_var refuse duplicate names.
          /// </summary>
          public static Hashtable Hvar=new Hashtable();///PERL変数
          public static Hashtable Hchild=new Hashtable();///親子リスト
          public static Hashtable Hindex=new Hashtable();///INDEXLIST
          public static Hashtable Hparag=new Hashtable();///段落名一覧
          public static Hashtable Hsection=new Hashtable();///節名一覧
          public static Hashtable Hascend=new Hashtable();///ASCENDING
          /// <summary>
          /// Item names in the order they were added to Hvar; with the fixed size, a
          /// thousand-and-first name throws IndexOutOfRangeException.
          /// </summary>
          public static string[]  Avar=new string[1000];///PERL変数 リスト print用
          public static int       Avar_ix=0;
          /// <summary>
          /// Procedure division lines filled by pd_set; after continuation joining, absorbed lines
          /// are left as empty strings, which every later loop skips. More than 3000 lines overflow
          /// the array.
          /// </summary>
          public static string[]   Apro=new string[3000];///PROCEDURE
          public static int        Apro_ix=0;

          //working
          public static string Level;
          /// <summary>
          /// These fields, Level through Scale, are reset and then filled by each Hvarsh call, so
          /// they describe only the most recent lookup and read "" or -1 when that name was not
          /// found.
          /// </summary>
          public static string PictureClause;
          public static string _Redf;
          public static string _Ocurs;
          public static string ParentItem;
          public static string _Ocurs_set;
          public static int   _Offs;
          public static int   _Keta;
          public static int   Scale;
          static int          Array_set_sw=0;
          /// <summary>
          /// Set to 1 by pd_set as soon as any stored line starts with "~&lt;"; it switches on the
          /// continuation joining pass.
          /// </summary>
          static int          Cr_rn=0;//PROCEDURE継続業フラグ

          /// <summary>
          /// Makes open_read_parse write the DB placeholder block once, just before the first line
          /// that is not a '#' comment.
          /// </summary>
          static int          Connec=0;//DBCONNECT


          /// <summary>
          /// Scans the file for '^' tag lines and files each one in the table its second character
          /// selects. Reading stops at the procedure division header, the same line from which
          /// pd_set starts collecting, so the two methods split one file between them.
          /// </summary>
          public static void  dd_set(string file)
          {
              string  sx;

            StreamReader sr=new StreamReader(file,Encoding.GetEncoding("Shift_JIS"));

            while((sx=sr.ReadLine())!=null)
            {
              if(sx.IndexOf("procedure ")>=0 && sx.IndexOf(" division")>=0) break;

              // A line too short to hold a ^ tag is passed over.
              if(sx.Length<2) continue;
              // Each table handler removes the two tag characters itself and splits the rest on
              // single spaces, so such a tag line needs at least a name word and a value word.
              if(sx[0]=='^' &&  sx[1]=='_')
              {
                    //^_PROGRAM_NAME_ value プログラム名のセット　中間言語チェックのためinc追加
                    perl_var_val(sx);
              }else if(sx[0]=='^' &&  sx[1]=='*'){
                    //^*FORANY programid id PERL SELECT at リストパターン　プログラム毎のFORANY SELECTのため
                    perl_select_file(sx);
              }else if(sx[0]=='^' &&  sx[1]=='?'){
                    //^?FORANY PERL select リストパターン　 FORANY SELECTのため
                    perl_select_file2(sx);
              }else if(sx[0]=='^' &&  sx[1]=='/'){
                    //インデックスリストのpack
                    perl_index_var(sx);
              }else if(sx[0]=='^' &&  sx[1]=='!'){
                    //asending 設定
                    perl_ascend_var(sx);
              }else if(sx[0]=='^' &&  sx[1]==':'){
                    ///親子テーブルリスト
                    perl_child_list(sx);
              }else if(sx[0]=='^'){
                    // A '^' followed by any character not tested above is ignored; "^+" sets
                    // Pg_name to the rest of the line.
                    if(sx[1]=='+'){
                       sx=sx.Remove(0,2);
                       Pg_name=sx;
                    }
               }
            }
            sr.Close();
        }

          /// <summary>
          /// Collects every non-empty line after the procedure division header into Apro, then, if
          /// any line opened a continuation with "~&lt;", merges each such line with the following
          /// lines up to the first one holding "&gt;~".
          /// </summary>
          public static void  pd_set(string file)
          {
            string  sx;
            int flag=0;

            StreamReader sr=new StreamReader(file,Encoding.GetEncoding("Shift_JIS"));

            while((sx=sr.ReadLine())!=null)
            {
              // The header line only sets flag and is not stored; all lines before it are skipped.
              if(sx.IndexOf("procedure ")>=0 && sx.IndexOf(" division")>=0)
              {
                    flag=1;
              }else if(flag==1)
              {
                   if(sx==""){
                   }else{
                   if(sx.Length>1 && sx[0]=='~' &&  sx[1]=='<') Cr_rn=1;
                   Apro[Apro_ix++]= sx;
                   }
              }
            }
            sr.Close();

            // Joining runs after the whole file is read, so Array.FindIndex can look ahead across
            // Apro for the closing marker.
            if(Cr_rn==1)
            {
                string  sx2="";
                string  sx4="",sx5="";
                int k=0;
                /////継続行の連結
                for(int i=0;i<Apro_ix;i++)
                {
                    sx2= Apro[i];
                    if(sx2=="") continue;
                    if(sx2.Length>1 && sx2[0]=='~' &&  sx2[1]=='<')
                    {
                        sx4="";
                        sx5="";
                        k=i;
                        // A line that holds its own ">~", or that no later line closes, joins nothing.
                        int end=sx2.IndexOf(">~")>=0 ? -1 : Array.FindIndex(Apro,i+1,Apro_ix-i-1,s=>s.IndexOf(">~")>=0);
                        // Each absorbed line is appended after one space and its slot set to "",
                        // so later passes skip it; middle lines lose trailing spaces, while the
                        // closing line only loses its ">~".
                        for(int j=i+1;j<=end;j++)
                        {
                          sx4=Apro[j];
                          if(sx4.IndexOf(">~")>=0)
                          {
                              sx4=sx4.Replace(">~","");
                              sx5=sx5+" "+sx4;
                              Apro[j]="";
                              k=j;
                              break;
                          }else{
                              sx4=sx4.TrimEnd();  //テキストの右側にあるスペースが文字列から取り除かれる
                              sx5=sx5+" "+sx4;
                              Apro[j]="";
                          }
                        }
                            // Example: "~<move a" followed by "  to b >~" gives sx5 = "   to b ",
                            // and Apro[i] becomes "move a   to b " with the second slot emptied.
                            sx2=sx2+sx5;
                            sx2=sx2.Replace("~<","");
                            sx2=sx2.Replace(">~","");
                            Apro[i]=sx2;
                            // Jumps past the absorbed lines, if any.
                            i=k;
                            continue;
                    }
                }
            }
        }

          /// <summary>
          /// Empties the first CodeEmitter.RTN entries of both CodeEmitter.Rtn and CodeEmitter.Etn.
          /// </summary>
          public static void  ary_clear()
          {
               for(int i=0;i< CodeEmitter.RTN;i++) CodeEmitter.Rtn[i]=CodeEmitter.Etn[i]="";
          }
      
          /// <summary>
          /// Runs two passes over Apro. The first records every section and paragraph name, so a
          /// duplicate stops the program before any output is written; the second writes output
          /// line by line, with proc_para writing labels and each line going through subscript
          /// conversion and then CodeEmitter.proc_codegen. pd_set must have filled Apro and dd_set
          /// must have filled Hvar before this runs.
          /// </summary>
          public static void  open_read_parse()
          {

            int  j;
            string[] sz1;

            string sx="";

            int wk_int;
            string wk_str;
            ///////////////////////////////////////
            ////  PROCEDUREの中の段落名の把握
            ////  段落名に節名 が　ないか
            ////
            //////////////////////////////////////
            //
            //
            for(int i=0;i<Apro_ix;i++)
            {
                // ----------------------------------------
                sx= Apro[i];
                if(sx==""){
                    continue;
                }
                // ----------------------------------------
                if(sx[0]!='_')
                {
                    continue;
                }
                // ----------------------------------------
                if(sx.IndexOf(" section")>=0)
                {
                          // A '_' line containing " section" must have "section" as its second
                          // word, e.g. "_A100 section" registers "_A100" in Hsection; any other
                          // shape ends the program with exit code 1.
                          sz1 = sx.Split(' ');
                          if(sz1[1]=="section")
                          {
                                sx=sz1[0];
                                if(Hsection.ContainsKey(sx))
                                {
                                  Console.WriteLine("open_read_parse "+"節名すでにあります？ "+sx);
                                  Environment.Exit(1);
                                }
                                Hsection[sx]="";
                          }else{
                                  Console.WriteLine("open_read_parse "+"節、段落名？ "+sx);
                                  Environment.Exit(1);
                          }
                }
                // ----------------------------------------
                if(Hparag.ContainsKey(sx))
                {
                  // Section names also land in Hparag, so a section and a paragraph cannot share a
                  // name; a '_' line without " section" is registered whole.
                  Console.WriteLine("open_read_parse "+"節、段落名すでにあります？ "+sx);
                  Environment.Exit(1);
                }
                // ----------------------------------------
                Hparag[sx]="";
                // ----------------------------------------
            }
            //
            int qcnt=0;//phpのクォート数
            //
            // -------------------------------------------------
            // procedureのセットスタート
            //
            for(int i=0;i<Apro_ix;i++)
            {
                // -----------------------------------------------------
                sx= Apro[i];
                // -----------------------------------------------------
                if(sx=="")
                {
                    continue;
                }
                // -----------------------------------------------------
                if(sx[0]=='#') // #はスキファイの行
                {
                   //コメント行はそのまま出力
                   sx="//"+sx+"\r\n";
                   // A '#' line is written as a "//" comment, which Ftext_h later turns back into
                   // a '#' comment, and it skips all conversion.
                   Fwrite("w01","",sx);
                   continue;
                }
                // -----------------------------------------------------
                if(Connec==0)
                { 
                    // The header is PHP text whose DB calls are commented out with '#'.
                    wk_str="$_TABL01=\"xxx_tabl\"; #//DB テーブル名をセット\r\n#Connect(); #//DB\r\n#UnConnect(); #//DB\r\n";
                    Fwrite("w01","",wk_str);
                    Connec=1;
                }
                // -----------------------------------------------------
                proc_para(sx); //コンテンツの判定

                // A line with a double quote is checked for ( ) , + or - inside a quoted part, so
                // that in that case only the text outside the quotes is converted.
                if(sx.IndexOf("\"")>=0)
                {
                  //------------------
                  //クォート内の数式チェック
                  //------------------
                  int     in_quote=0;//string flag
                  int     quote_arith=0;//数式含む
                  // in_quote flips at each '"', so the text between the first and second quote,
                  // third and fourth, and so on counts as inside; the first listed character found
                  // inside ends the scan.
                  for(j=0;j<sx.Length;j++)
                  {
                      if(in_quote==0 && sx[j]=='"')
                      {
                            in_quote=1;
                            continue;
                      }
                      if(in_quote==1 && sx[j]=='"') 
                      {
                            in_quote=0;
                            continue;
                      }
                      //string内
                      if(in_quote==1)
                      {
                        //数式含むかチェック()+-,
                        if(sx[j]=='(' || sx[j]==')' || sx[j]==',' || sx[j]=='+' || sx[j]=='-')
                        {
                          quote_arith=1;
                          break;
                        }
                      }
                  }

                  //------------------
                  //添字の変換
                  //------------------
                  if(quote_arith==0)
                  {
                     array_chk2(ref sx);  //(0,b,3) (1,1) 配列の場合
                  }
                  //------------------
                  //文中に数式が
                  //------------------
                  else
                  {
                      wk_int=0;
                      // RemoveEmptyEntries drops the empty piece after a closing quote at the end,
                      // so a line ending in '"' needs that quote added back after joining.
                      if(sx[sx.Length-1]=='"'){
                          wk_int=1;
                      }
                      sz1 = sx.Split(new char[] {'"'},StringSplitOptions.RemoveEmptyEntries); 
                      // Even-indexed pieces are the text outside quotes when the line does not
                      // open with a quote; each is converted and padded with a space on both sides
                      // before the pieces are joined back with '"'.
                      for(j=0;j<sz1.Length;j=j+2)
                      {
                          array_chk2(ref sz1[j]);
                          sz1[j]=" "+sz1[j]+" ";
                      }
                      wk_str=string.Join("\"",sz1);
                      if(wk_int==1)
                      {
                        wk_str=wk_str+'"';
                      }
                      sx=wk_str;  
                  }
                }else{
                  //---------------------
                  array_chk2(ref sx);  //(0,b,3) (1,1) 配列の場合
                  //---------------------
                }
                ///------------
                CodeEmitter.proc_codegen(qcnt,sx);//中間言語への変換

            }
        }
          static void  proc_para(string sx)
          {
              string sx2="";
              // A bare "exit" becomes "int exit; //exit" after the dep0 indent that if_depth
              // prepares; Ftext_h later recognises that "//exit" line and replaces it with
              // "#exit".
              if(sx=="exit")
              {
                  CodeEmitter.if_depth(0,ref sx2,CodeEmitter.if_dep);
                  sx=String.Format("{0}int exit; //{1}\r\n",CodeEmitter.dep0,sx);
                  Fwrite("w01","",sx);
                  return;
              }
              // For a '_' line the label "name:" is written, and its output index is recorded in
              // Hparag, in Hsection for sections, and in the parallel CodeEmitter arrays Para,
              // Pa_ichi and Pa_kbn at Pa_idx. The name checks fail only for a name the first pass
              // of open_read_parse did not register.
              if(sx[0]=='_')
              {
                  int     flag=0;
                  string[] sz1;

                  if(sx.IndexOf(" section")>=0)
                  {
                          sz1 = sx.Split(' ');
                          if(sz1[1]=="section")
                          {
                                sx=sz1[0];
                                flag=1;
                          }else{
                                  Console.WriteLine("proc_para "+"節、段落名？ "+sx);
                                  Environment.Exit(1);
                          }
                  }
                  CodeEmitter.if_depth(0,ref sx2,CodeEmitter.if_dep);
                  sx2=String.Format("{0}{1}:\r\n",CodeEmitter.dep0,sx);
                  int ix=Fwrite("w01","",sx2);     //段落名は出力
                  if(flag==1)
                  {
                      if(!Hsection.ContainsKey(sx))
                      {
                        Console.WriteLine("proc_para "+"節名ない？ "+sx);
                        Environment.Exit(1);
                      }
                      // Values in Hsection and Hparag change here from the placeholder "" to the
                      // int output index.
                      Hsection[sx]=ix;
                      CodeEmitter.Pa_kbn[CodeEmitter.Pa_idx]=1; //節
                  }
                  if(flag==0)
                  {
                      CodeEmitter.Pa_kbn[CodeEmitter.Pa_idx]=0; //段落
                  }

                  if(!Hparag.ContainsKey(sx))
                  {
                    Console.WriteLine("proc_para "+"節、段落名ない？ "+sx);
                    Environment.Exit(1);
                  }
                  Hparag[sx]=ix;
                  CodeEmitter.Para[CodeEmitter.Pa_idx]=sx;
                  CodeEmitter.Pa_ichi[CodeEmitter.Pa_idx]=ix;        //段落名位置記録
                  CodeEmitter.Pa_idx++;
              }
          }



         //------------------
         //数値のチェック
         //------------------
         public static void suji_chk_arith(string pic,ref string ss) 
         {
             //xx 符号以外に数字以外の文字はまずいよ
             //符号がついてるとき、符号以外の数字はまずいよ
             //pic x 文字のとき
             //pic 9 数字のような "0000"はちょっとたまに変換してFOR等でエラーになる
             if(pic.IndexOf("x")>=0 || pic.IndexOf("S")>=0)
             {
                 // Pictures containing "x" or "S" are not checked at all.
                 return ;  //文字はOK
             }

             int i;
             int kes;
             int sign;
             int wk_int;
             int  arith=0;
             int  arith1=1; //evalの可能性があるから
             int  arith2=2; //SQL文の可能性があるから
             string  wk_str="";
             string[] sz1;
             bool    flag;

             // The expression is split on spaces; operator tokens are skipped and each operand is
             // either a data item found by Hvarsh or a literal checked by CheckNumericValue. The
             // loop returns at the first operand that settles the check; the method returns no
             // value.
             sz1 = ss.Split(new char[] {' '},StringSplitOptions.RemoveEmptyEntries);
             int ixm=sz1.Length;

             // With "v" in pic every operand is checked (arith2); otherwise a found item whose own
             // picture holds "v" ends the check at once (arith1).
             if(pic.IndexOf("v")>=0)
             {
               arith=arith2;//Ｖは演算必要
             }else{
               arith=arith1;//Ｖ以外は場合によっては演算不要
             }

             for(i=0;i<ixm;i++ )
             {
               if(sz1[i]=="+" || sz1[i]=="-" || sz1[i]=="*" || sz1[i]=="/" || sz1[i]=="%")
               {
                   continue;
               }

               // Hvarsh overwrites Level, PictureClause and the other shared fields on every call,
               // whether the token is found or not.
               flag=Hvarsh(sz1[i],ref wk_str); 
               //変数はＯＫ

               if(arith==arith1){
                   if(flag)
                   {
                      // PictureClause here is the looked-up item's picture, set by the Hvarsh call
                      // above, not the pic argument.
                      if(PictureClause.IndexOf("v")>=0)
                      {
                        return ;
                      }
                      continue;
                   }
                   wk_int=0;
                   kes=0;
                   wk_str=sz1[i];
                   sign=0;
                   // A numeric literal with digits after the point, e.g. "1.50" giving kes 2, ends
                   // the check.
                   wk_int=CheckNumericValue(pic,ref sign,ref kes,ref wk_str);
                   if(wk_int==1 && kes>0)
                   {
                      return ;
                   }
               }

               //１以外
               if(arith==arith2)
               {
                   if(flag)
                   {
                      continue;
                   }
                   wk_int=0;
                   kes=0;
                   wk_str=sz1[i];
                   sign=0;
                   wk_int=CheckNumericValue(pic,ref sign,ref kes,ref wk_str);
                   if(wk_int==1 && kes>0)
                   {
                      return ;
                   }
               }
             }
         }
         /// <summary>
         /// Returns 1 when xx is an optionally signed decimal literal, 0 when any other character
         /// appears, and 9 when it is numeric but pic contains "x" or "S". sign becomes 1 for a
         /// leading '-', 2 for '+', plus 10 when the literal ends in 'm'; kes gets the digit count
         /// after the point. Example: "-00.10" has its dot at index 3 and len 5, giving sign 1, kes
         /// 2, return 1. xx must not be empty, since xx[0] is read first.
         /// </summary>
         public static int CheckNumericValue(string pic,ref int sign,ref int kes,ref string xx) 
         {
             //pic Pic値
             //sign　符号付き
             //kes　小数点以下の桁数
             //xxが数字限定
             //xxがマイナスで始まってもよし　プラスで始まってもよし
             //左詰めの小数対応 00.10とか
             //小数点以下の桁数だけしかチェックしない　181210追加
     
             //check 数字か
             int j=1;
             int jj;
             int i=0;
             int dot_cnt=0;
           
             //check sign
             int len=xx.Length-1;
             int m_flag=0;
             int dot_ix=-1;

             sign=0;
   
             //左詰めの小数対応 00.10とか
             if(xx[0]=='-' ||  xx[0]=='+')
             {
                jj=1;
                if(xx[0]=='-') sign=1;
                if(xx[0]=='+') sign=2;
             }else{
                jj=0;
             }
   
   
             //cobol生単精度コンパイルコードの'm'識別
             if(xx[len]=='m')
             {
               // Shortening len keeps the trailing 'm' out of the digit check.
               len=xx.Length-2; //'m'は最後にしてつける
               m_flag=1;
               sign=sign+10; //コンパイルコードの'm'付きの制御の為
             }
                
             // Dots are counted but allowed; with more than one dot the literal still passes and
             // kes stays 0.
             for(i=jj;i<=len;i++)
             {
               if(xx[i]=='.'){
                  dot_ix=i;
                  dot_cnt++;
               }
               if(xx[i]=='.'){
               }else{
                 if(xx[i]<'0' || xx[i]>'9'){
                   j=0;
                   break;
                 }
               }
             }
             if(j==0){
               return 0;
             }
   
             //check 数字の場合の小数点以下の桁数をチェック
             if(j==1)
             {
               if(dot_cnt==1 && jj<=dot_ix && dot_ix<=len){
                 kes=len-dot_ix; //小数点以下の桁数
               }else{
                 kes=0;
               }
       
               if(pic.IndexOf("x")>=0 || pic.IndexOf("S")>=0)
               {
                   Console.WriteLine("suji_chk ER PIC? return=9 "+pic+ " " +xx);
                   return 9; //ERR　文字はOK  数字はだめ
               }
   
               //cobol生単精度コンパイルコードの'm'識別
               if(pic.IndexOf("v")<0 && m_flag==1)
               {
                   // For a picture without "v", the 'm' is removed from the caller's string, e.g.
                   // "12m" becomes "12".
                   xx=xx.Replace("m","");
               }
             }
   
             return j;
         }
         //------------------------------
         // ()の配列 -> []、{:}の部分参照 -> substr()
         //作り　2(11)->2[10]
         //------------------------------
         public static void  array_chk2(ref string sx)
         {
             // Nothing to do unless the line holds both '(' and ')' or both '{' and '}'. Tokens
             // are expected to be space-separated, e.g. "AB ( 1 , 2 )", so that brackets are words
             // of their own.
             if((sx.IndexOf("(")<0 || sx.IndexOf(")")<0 ) &&
                (sx.IndexOf("{")<0 || sx.IndexOf("}")<0) )
             {
               return;
             }

             string wk_str="";
   
             bool  flag;
             string   wk_str2,wk_str3,wk_str4;
             string[] sz1;
             int j,k=0;
             int brkt=-1;

             ////////////////////////////////////////////////
             //////// ()の配列の場合
             ////////////////////////////////////////////////

             if(sx.IndexOf("(")>=0 && sx.IndexOf(")")>=0)
             {
                int h=0;
                string  wk_str7;

                wk_str7=sx;
                // Each pass rewrites at most one subscripted item and breaks out with brkt at its
                // '(' index, which sends the loop round again; converted groups use '[' and are
                // not matched again.
                do{
                sz1 = wk_str7.Split(new char[] {' '},StringSplitOptions.RemoveEmptyEntries);
     
                k=sz1.Length;
                for(int i=0;i<k;i++)
                {
                      brkt=-1;
                      j=h=brkt;
                      if(i-1>=0 && sz1[i]=="(")
                      {
                         brkt=i;
     
                         h=i;
                         flag=Hvarsh(sz1[i-1],ref wk_str);
                         // Hvarsh also sets _Ocurs_set; items whose sixth descriptor field is "0"
                         // keep their parentheses.
                         if(flag && _Ocurs_set!="0")
                         {
                                // The group ends at the first ')', unless another '(' comes first,
                                // in which case this '(' is left alone.
                                for(int jx=i+1;jx<k;jx++)//AB [] の+3とか
                                {
                                   if(sz1[jx]=="(") break;
                                   if(sz1[jx]==")")
                                   {
                                       j=jx;
                                       break;
                                   }
                                }
                                if(h>0 && j>0)
                                {
                                      //　添字の配列　sz1[i,j]　自分の配列まで分割
                                      wk_str4=wk_str3=wk_str2="";

                                      // Example: tokens AB ( 1 , 2 ) + X give wk_str2 "AB",
                                      // wk_str3 "( 1 , 2 )" and wk_str4 "+ X".
                                      wk_str2=string.Join(" ",sz1,0,h-1+1);     //])の間の空白
                                      wk_str3=string.Join(" ",sz1,h,j-h+1);     //])の間の空白
                           
                                      if(j<k-1){
                                      wk_str4=string.Join(" ",sz1,j+1,(k-1)-(j+1)+1); //]の直後
                                      }
                                      //
                                      //　添字の配列　sz1[total+1] に変換する
                                      array_set2(_Ocurs_set,ref wk_str3);   //末尾に　total+1　付き
                                      // Only the subscript's commas become "][", turning "[1,2]" into
                                      // PHP's "[1][2]" form; other commas on the line stay.
                                      wk_str3=wk_str3.Replace(",","][");

                                      // Continuing the example with one ':' in the occurs-set,
                                      // array_set2 returns "[0,1]", the comma swap makes "[0][1]",
                                      // and wk_str7 becomes "AB[0][1] + X", with no space before
                                      // the bracket.
                                      wk_str7=wk_str2+wk_str3+" "+wk_str4;
                                      break;
                                }
                         }
                      }
                }
                }while(brkt>=0);

                sx=wk_str7;
             }

       if(sx.IndexOf("{")<0 || sx.IndexOf("}")<0)
       {
           return;
       }
     
       ////////////////////////////////////////////////
       ///// 部分参照 {:} の場合
       ////////////////////////////////////////////////
   
            string wk_str6;
            // Tokens from '{' to '}' are folded into the item before the '{', and the ':' becomes
            // "-1," (or "-1" directly before '}') so the one-based start turns zero-based.
            // Example: "A { 3 : 2 }" becomes "substr(A,3-1,2)" and "A { 3 : }" becomes
            // "substr(A,3-1)". The '{' needs an item token before it.
            wk_str6 = sx;
            sz1 = wk_str6.Split(new char[] {' '},StringSplitOptions.RemoveEmptyEntries);

            k=sz1.Length;
            string   wk_str5="";
            brkt=-1;
            for(int i=0;i<k;i++)
            {
                 if(sz1[i]=="{")
                 {
                    wk_str5="";
                    brkt=-1;
                    sz1[i]="";
                    for(j=i+1;j<k;j++)
                    {
                      if(sz1[j]==":")
                      {
                        if(j+1<k && sz1[j+1]=="}"){
                          sz1[j]="-1";
                        }else{
                          sz1[j]="-1,";
                        }
                      }
                      if(sz1[j]=="}")
                      {
                        sz1[j]=")";
                        brkt=j;
                      }
                      wk_str5=wk_str5+sz1[j];
                      sz1[j]="";
                            
                      if(brkt>0) break;
                    }
                       //
                    sz1[i-1]="substr(" + sz1[i-1] + "," +wk_str5;
                 }
            }
            // Emptied tokens stay in the array, so the join leaves runs of spaces where they were.
            wk_str6=string.Join(" ",sz1);
            sx=wk_str6;
       //
     }
         //-------------------------------------
         // 数字
         //-------------------------------------
         public static bool IsUnsignedNumber(string xx)
         {
             // True when xx, after an optional leading '+', holds only digits 0 to 9; a lone "+"
             // passes because no character is left to test, and an empty string throws on xx[0].
             bool flag=true;
             int i,j;

             if(xx[0]=='+')
             {
                j=1;
             }else{
                j=0;
             }
             for(i=j;i< xx.Length;i++)
             {
                if(xx[i]<'0' || xx[i]>'9')
                {
                    flag=false;
                    break;
                }
             }
             return flag;
         }
         //-------------------------------------
         //----------------------------
         //  ()の配列分解
         //  AB(dd)->AB[\b0][\b2...]
         //----------------------------
         public static void  array_set2(string ocurs_set,ref string sx)
         {
             // Turns one space-separated "( ... )" subscript group into a compact "[...]" list
             // with each subscript made zero-based. ocurs_set only supplies kuro, its count of
             // ':', which is the number of commas the group must contain.
             if(sx.IndexOf("(")<0 || sx.IndexOf(")")<0)
             {
                 return;
             }
     
             string  wk_str,wk_str2,wk_str3;
             int     i,j;
             int     wk_int=0;
             int     cnt=0;

             // Example: an occurs-set with one ':' gives kuro 1, so two subscripts and one comma
             // are expected.
             int     kuro=(ocurs_set.Length)-(ocurs_set.Replace(":","")).Length;
             wk_str=sx;
             // Commas are counted, and one is inserted after a subscript directly followed by
             // another item or number, e.g. "( I J )" becomes "( I , J )" when both names are in
             // Hvar; a subscript followed by '+' or '-' takes the offset along before the comma.
             // Fewer than kuro commas ends the program.
             if(kuro>0) {//素材　双方クロスの場合は配列全部展開しない

                 string[] sz1;
                 sz1 = sx.Split(new char[] {' '},StringSplitOptions.RemoveEmptyEntries);
                 int k=sz1.Length;
                 
                 string   val="";
                 bool     flag;

                 cnt=0;
                 j=0;
                 for(i=0;i<k;i++ )
                 {
                   if(sz1[i]=="(" || sz1[i]==")") continue;
                   flag=Hvarsh(sz1[i],ref val);
                   if(flag || IsUnsignedNumber(sz1[i]))
                   {
                       //添字変数か添字の数値だけ
                       //１つ先見て　+,-は数値に連結
                       if(i+1<k && sz1[i+1]=="+" || sz1[i+1]=="-" )
                       {
                         if(i+3<k && sz1[i+3]==",")
                         {
                           cnt++;
                           i=i+3;
                           j++;
                         }else if(i+2<k){
                           sz1[i+2]=sz1[i+2]+" ,";
                           cnt++;
                           i=i+2;
                         }
                         //１つ先見て　+,-は数値に連結
                         if(cnt<kuro)
                         {
                           continue;
                         }else{
                           break;
                         }
                       }
                       //
                       if(i+1<k)
                       {
                         //１つ先見て　,
                         if(sz1[i+1]==",")
                         {
                           cnt++;  
                           i=i+1;
                           j++;
                         }else if(Hvarsh(sz1[i+1],ref val) || IsUnsignedNumber(sz1[i+1])){
                           sz1[i]=sz1[i]+" ,";  
                           cnt++;
                         }
                         if(cnt>=kuro){
                            break;
                         }
                       }
                   }
                 }
                       //
                 if(cnt<kuro)
                 {
                   Console.WriteLine("array_set2 ERR! 配列次元？ "+sx+" "+kuro+" "+cnt);
                   Environment.Exit(1);
                 }

                 wk_str2=string.Join(" ",sz1);
                 wk_str=wk_str2;
                }
       
                // From here parentheses are brackets; first the last subscript, the one before
                // ']', is lowered by one.
                wk_str=wk_str.Replace("(","[");
                wk_str=wk_str.Replace(")","]");

                //
                string[] sz2;
                sz2 = wk_str.Split(new char[] {' '},StringSplitOptions.RemoveEmptyEntries);
                int m=sz2.Length;

                //
                if(kuro==0)                //素材結合以外の配列　OCC数が＋１コに１減る
                {
                  // A literal "2" becomes "1", "+ 3" becomes "+2", "- 1" becomes "-2", and
                  // anything else gets "-1" appended, e.g. "I" becomes "I-1".
                  i=m-1; //配列要素数の最後
                  if(i-2>=0 && (sz2[i-2]=="+" || sz2[i-2]=="-") && IsUnsignedNumber(sz2[i-1]))
                  {
                        wk_str2=sz2[i-2]+ sz2[i-1];
                        wk_int=int.Parse(wk_str2);
                        wk_int--;
                        if(wk_int>=0){
                          wk_str2="+"+wk_int;
                        }else{
                          wk_str2=wk_int.ToString();
                        }
                        sz2[i-1]=wk_str2; //連結
                        sz2[i-2]=" ";
                  }
                  else if(i-1>=0 && IsUnsignedNumber(sz2[i-1]))
                  {
                    wk_int=int.Parse(sz2[i-1]);
                    wk_int--;
                    wk_str2=wk_int.ToString();
                    sz2[i-1]=wk_str2;
                  }else{
                    sz2[i-1]=sz2[i-1]+"-1";
                  }
                }else{
                 i=m-1; //配列要素数の最後
                 if(i-2>=0 && (sz2[i-2]=="+" || sz2[i-2]=="-") && IsUnsignedNumber(sz2[i-1]))
                 {
                        wk_str2=sz2[i-2]+ sz2[i-1];
                        wk_int=int.Parse(wk_str2);
                        wk_int--;
                        if(wk_int>=0){
                          wk_str2="+"+wk_int;
                        }else{
                          wk_str2=wk_int.ToString();
                        }
                        sz2[i-1]=wk_str2; //連結
                        sz2[i-2]=" ";
                 }
                 else if(i-1>=0 && IsUnsignedNumber(sz2[i-1]))
                 {
                    wk_int=int.Parse(sz2[i-1]);
                    wk_int--;
                    wk_str2=wk_int.ToString();
                    sz2[i-1]=wk_str2;
                 }else{
                    sz2[i-1]=sz2[i-1]+"-1";
                 }

                  // The subscript before each of the first kuro commas is lowered the same way, so
                  // "[ 1 , 2 ]" becomes "[ 0 , 1 ]".
                  j=0;
                  for(i=1;i<m;i++)
                  {
                     if(sz2[i]==",")
                     {
                      if(i-2>=0 && (sz2[i-2]=="+" || sz2[i-2]=="-") && IsUnsignedNumber(sz2[i-1]))
                      {
                             wk_str2=sz2[i-2]+ sz2[i-1];
                             wk_int=int.Parse(wk_str2);
                             wk_int--;
                             if(wk_int>=0){
                               wk_str2="+"+wk_int;
                             }else{
                               wk_str2=wk_int.ToString();
                             }
                             sz2[i-1]=wk_str2; //連結
                             sz2[i-2]=" ";
                      }
                      else if(IsUnsignedNumber(sz2[i-1]))
                      {
                        wk_int=int.Parse(sz2[i-1]);
                        wk_int--;
                        wk_str2=wk_int.ToString();
                        sz2[i-1]=wk_str2;
                      }else{
                        sz2[i-1]=sz2[i-1]+"-1";
                      }
                      j++;
                      if(j>=kuro) break;
                    } //if(sz2[i]==",")
                 }//for
                }//else

                // Spaces are removed last, so "[ I   +1 ]" ends as "[I+1]" and "[ 0 , 1 ]" as
                // "[0,1]".
                wk_str3=string.Join(" ",sz2);
                wk_str3=wk_str3.Replace("[ ","[");
                wk_str3=wk_str3.Replace(" ]","]");
                wk_str3=wk_str3.Replace(" , ",",");
                wk_str3=wk_str3.Replace(" ","");
            sx=wk_str3;
            }

         //----------------------------
         //  ()の配列分解 旧版
         //----------------------------
         public static void  array_set2_old(string ocurs_set,ref string sx)
         {
             // Converts a subscript group as array_set2 does, but by compacting the text first,
             // checking that the commas at bracket depth 1 equal kuro, then walking the tokens
             // backwards and lowering the subscript before each top-level ']' or ','.
             if(sx.IndexOf("(")<0 || sx.IndexOf(")")<0)
             {
                 return;
             }

             string  wk_str,wk_str2;
             int     i,cnt,m,depth,cnt2;
             int     wk_int;

             int     kuro=(ocurs_set.Length)-(ocurs_set.Replace(":","")).Length;
             wk_str=sx;
             // Example: "( 2 , I )" compacts to "[2,I]", which has one top-level comma; any spaces
             // still left become commas.
             wk_str=wk_str.Replace("( ","[");
             wk_str=wk_str.Replace(" )","]");
             wk_str=wk_str.Replace(" , ",",");
             wk_str=wk_str.Replace(" + ","+");
             wk_str=wk_str.Replace(" - ","-");
             wk_str=wk_str.Replace(" [","[");
             wk_str=wk_str.Replace("] ","]");
             wk_str=wk_str.Replace(" ",",");

             //配列次元の数
             cnt=0;
             depth=0;
             for(i=0;i<wk_str.Length;i++)
             {
                 if(wk_str[i]=='[')
                 {
                     depth++;
                 }else if(wk_str[i]==']'){
                     depth--;
                 }else if(depth==1 && wk_str[i]==','){
                     cnt++;
                 }
             }
             if(cnt!=kuro)
             {
                 Console.WriteLine("array_set2 配列次元？ ERR! "+wk_str+" "+kuro+" "+cnt);
                 Environment.Exit(1);
             }

             // The compact text is spread out again so each bracket, comma and sign is a token of
             // its own, e.g. "[ 2 , I ]".
             wk_str=wk_str.Replace("[","[ ");
             wk_str=wk_str.Replace("]"," ]");
             wk_str=wk_str.Replace(","," , ");
             wk_str=wk_str.Replace("+"," + ");
             wk_str=wk_str.Replace("-"," - ");

             string[] sz1;
             sz1 = wk_str.Split(new char[] {' '},StringSplitOptions.RemoveEmptyEntries);
             m=sz1.Length;

             //後ろから添字を１減らす
             depth=0;
             cnt2=0;
             // Walking back from ']', the example becomes "[ 1 , I-1 ]" and, after the final
             // joins, "[1,I-1]".
             for(i=m-1;i>=0;i--)
             {
                 if(sz1[i]=="]")
                 {
                     depth++;
                 }
                 if(sz1[i]=="[" || sz1[i].IndexOf("[")>=0)
                 {
                     depth--;
                 }
                 if(depth==1)
                 {
                     if(sz1[i]=="]" || sz1[i]==",")
                     {
                         if(i-2>=0 && (sz1[i-2]=="+" || sz1[i-2]=="-") && IsUnsignedNumber(sz1[i-1]))
                         {
                             wk_str2=sz1[i-2]+ sz1[i-1];
                             wk_int=int.Parse(wk_str2);
                             wk_int--;
                             if(wk_int>=0){
                               wk_str2="+"+wk_int;
                             }else{
                               wk_str2=wk_int.ToString();
                             }
                             sz1[i-1]=wk_str2; //連結
                             sz1[i-2]=" ";
                             cnt2++;
                             continue;
                         }
                         if(IsUnsignedNumber(sz1[i-1]))
                         {
                             wk_int=int.Parse(sz1[i-1]);
                             wk_int--;
                             wk_str2=wk_int.ToString();
                             sz1[i-1]=wk_str2;
                             cnt2++;
                         }else{
                             sz1[i-1]=sz1[i-1]+"-1";
                             cnt2++;
                         }
                     }
                 }
             }

             if(cnt!=cnt2)
             {
                 Console.WriteLine("array_set2 ER? [n,m][n-1,m-1]..[-1]の数？? ci="+cnt+" cnt="+cnt2);
             }

             wk_str=string.Join(" ",sz1);
             wk_str=wk_str.Replace("[ ","[");
             wk_str=wk_str.Replace(" ]","]");
             wk_str=wk_str.Replace(" , ",",");
             wk_str=wk_str.Replace(" ","");
             sx=wk_str;
         }

         //-------------------------------------
         // SELECT 別名
         //-------------------------------------
         public static void  perl_select_file2(string sx)
         {
             // The text after the two tag characters is split on single spaces, and the first word
             // maps to the second in Hsele2; a repeated key takes the later value.
             sx = sx.Remove(0,2);
             string[] sz1;
             sz1 = sx.Split(' ');
             Hsele2[sz1[0]]=sz1[1]; 
         }

         public static void  perl_select_file(string sx)
         {
             // Same layout as perl_select_file2, stored in Hsele; a repeated key takes the later
             // value.
             sx = sx.Remove(0,2);
             string[] sz1;
             sz1 = sx.Split(' ');
             Hsele[sz1[0]]=sz1[1]; 
         }
         //-------------------------------------
         // PERL変数
         //-------------------------------------
         public static void  perl_var_val(string sx)
         {
              // Registers one data item: the first word is the name, the second its descriptor,
              // cut at "_^" when the line holds that marker. Hvarsh later reads nine '|'-separated
              // fields from it and parses the seventh to ninth as integers, so a shorter
              // descriptor makes that lookup throw.
              sx = sx.Remove(0,2);

              //Hvar[key]=val;  ^_項目名 Lv|Pic|Redf|Ocurs|Oya|Offs|Keta|Kes

              string[] sz1;
              sz1 = sx.Split(' ');

              string sx1=sz1[0];  //項目名
              string sx2="";      //値

              if(sx.IndexOf("_^")>=0)
              {
                string[] sz2;
                sz2 = sz1[1].Split(new string[] {"_^"}, System.StringSplitOptions.None); 
                sx2=sz2[0];//値
              }else{
                sx2=sz1[1];//値
              }

              //
              if(Hvar.ContainsKey(sx1))
              {
                  // A name registered twice, by this tag or an index tag, ends the program with
                  // exit code 1.
                  Console.WriteLine("perl_var_val Hvar ＶＡＲすでにあります。？ "+sx1);
                  Environment.Exit(1);
              }
              Hvar[sx1]=sx2;  
              // Avar keeps registration order, which a Hashtable does not.
              Avar[Avar_ix++]= sx1;
         }
         //-------------------------------------
         // PERL変数 INDEX
         //-------------------------------------
         public static void  perl_index_var(string sx)
         {
              sx = sx.Remove(0,2);

              //Hvar[key]=val;  ^_項目名 Lv|Pic|Redf|Ocurs|Oya|Offs|Keta|Kes

              string[] sz1;
              sz1 = sx.Split(' ');

              string sx1=sz1[0];  //項目名
              
              if(Hvar.ContainsKey(sx1))
              {
                  Console.WriteLine("perl_index_var Hvar ＶＡＲすでにあります。？ "+sx1);
                  Environment.Exit(1);
              }
              // Index names get a fixed descriptor whose sixth field is "0", so array_chk2 never
              // treats an index name as a subscripted item; the tag's second word goes to Hindex.
              Hvar[sx1]="79|9(9)|0|0|+|0|0|9|0|20";  
              Hindex[sx1]=sz1[1];  
              Avar[Avar_ix++]= sx1;
         }

         //-------------------------------------
         // PERL ASCENDING 一覧
         //-------------------------------------
         public static void  perl_ascend_var(string sx)
         {
              sx = sx.Remove(0,2);
              string[] sz1;
              sz1 = sx.Split(' ');
              string sx1=sz1[0];  //項目名

              //ascending 
              if(Hascend.ContainsKey(sx1))
              {
                  Console.WriteLine("perl_ascend_var Hascend ＶＡＲすでにあります。？ "+sx1);
                  Environment.Exit(1);
              }
              // The first word names the item and the second is stored in Hascend; a repeated name
              // ends the program.
              Hascend[sx1]= sz1[1];  
         }
         //-------------------------------------
         // PERL TABLE 親子一覧
         //-------------------------------------
         public static void  perl_child_list(string sx)
         {
              sx = sx.Remove(0,2);
              string[] sz1;
              sz1 = sx.Split(' ');
              string sx1=sz1[0];  //親テーブル名

              if(Hchild.ContainsKey(sx1))
              {
                  Console.WriteLine("perl_child_list Hchild ＶＡＲすでにあります。？ "+sx1);
                  Environment.Exit(1);
              }
              // Maps a parent table name to the tag's second word; a repeated parent ends the
              // program.
              Hchild[sx1]= sz1[1];  
         }

         public static void Ftext(string file,string kbn)
         {
             // Ftext_f copies the work file written in file mode, Ftext_h builds the PHP file from
             // Hout in hash mode.
             if(Out_F=="file")
             {
                 Ftext_f(file,kbn);
             }else if(Out_F=="hash"){
                 Ftext_h(file,kbn);
             }
        }
        public static void Ftext_f(string file,string kbn)
        {
         //    FILEをクローズ
            if(Out_F_open==1)
            {
               // The writer must be closed before the same work file is opened for reading; empty
               // lines are dropped in the copy.
               Out_F_sw.Close();
               Out_F_open=0;
            }

            StreamReader sr=new StreamReader(Out_F_file,Encoding.GetEncoding("Shift_JIS"));
            StreamWriter sw=new StreamWriter(file,false,Encoding.GetEncoding("Shift_JIS"));

            string  sx;
            while((sx=sr.ReadLine())!=null)
            {
              if(sx=="")         continue;
              sw.WriteLine(sx);
            }
            sr.Close();
            sw.Close();
        }
        /// <summary>
        /// Builds the PHP file in steps through two work files in the current directory: dump Hout
        /// then Hout3 into file, reframe and reindent that into cobtophp_wot.txt, find which shared
        /// variables each function uses, write cobtophp_wox.txt with global declarations, and copy
        /// the result back over file.
        /// </summary>
        public static void Ftext_h(string file,string kbn)
        {
 
            //----------------------------
            // phpファイル出力
            //  Hout ix=0 -> ix<CodeEmitter.Pcnt 各行のファイル出力
            //  Hout3 ix=0 -> ix<Hout3ix セクションコードのファイル出力
            //----------------------------
            StreamWriter sw=new StreamWriter(file,false,Encoding.GetEncoding("Shift_JIS"));

            int     ix=0;    //Hout用ix 
            string  sx="";
            // Entries equal to "" are skipped; a missing index casts to null, which Write outputs
            // as nothing.
            for(;ix<CodeEmitter.Pcnt;ix++)
            {
                sx=(string)Hout[ix];
                if(sx=="")       continue;
                sw.Write(sx);
            }
            ix=0;    //Hout3用ix
            for(;ix<Hout3ix;ix++)
            {
                sx=(string)Hout3[ix];
                if(sx=="")       continue;
                sw.Write(sx);
            }
            sw.Close();

            //---------------
            //　ワーク作成
            //---------------
            StreamReader sr=new StreamReader(file,Encoding.GetEncoding("Shift_JIS"));
            // The PHP header goes first: the opening tag, a banner with the file name, and the
            // include lines.
            StreamWriter sw_work=new StreamWriter("cobtophp_wot.txt",false, System.Text.Encoding.GetEncoding("Shift_JIS"));

            sx="<?php";
            sw_work.WriteLine(sx);
            sx="###################################################################";
            sw_work.WriteLine(sx);
            sx="# "+file;
            sw_work.WriteLine(sx);
            sx="###################################################################";
            sw_work.WriteLine(sx);
            sx="include_once 'C_B.inc';";
            sw_work.WriteLine(sx);
            sx="include_once 'P_D.inc';";
            sw_work.WriteLine(sx);

            // Example: "prog.php" gives the include "prog_dd.php"; every ".php" in the name is
            // removed before the suffix is added.
            string ddfile=file;
            ddfile=ddfile.Replace(".php","");
            ddfile=ddfile+"_dd.php";
            sx="include_once '"+ddfile+"';\r\n";
            sw_work.WriteLine(sx);

            //--------
            // コメントとカッコを調整し
            // カッコ　{は2以上にならないはずだから
            //--------
            int       bracket=0;
            string    wk_str="";

            while((sx=sr.ReadLine())!=null)
            {   
                //コメント
                if(sx[0]=='/' && sx[1]=='/')
                {
                    // A "//" comment becomes a '#' comment: "//#note" and "//note" both give
                    // "#note".
                    sx=sx.Remove(0,2);
                    if(sx[0]!='#'){
                      sx='#'+sx;
                    }
                    sw_work.WriteLine(sx);
                    continue;
                }
                // Method headers become PHP functions with no indent, so each function line starts
                // with 'f', which the later passes test for.
                if(sx.IndexOf("static void")>=0)
                {
                    sx=sx.Replace("static void","function");
                    sx=sx.TrimStart();
                    sw_work.WriteLine(sx);
                    continue;
                }

                //exit
                wk_str=sx;
                wk_str=wk_str.TrimStart();
                // Matches the "int exit; //exit" line written by proc_para.
                if(wk_str[0]=='i' && wk_str.IndexOf("//exit")>=0)
                {
                    wk_str="   #exit";
                    sx=wk_str;
                    sw_work.WriteLine(sx);
                    continue;
                }

                //パディング
                if(sx.IndexOf("}")>=0)
                {
                   // A line with '}' is outdented before it is written and a line with '{' raises
                   // the level afterwards, three spaces per level; each line counts at most one of
                   // each, and the level is held at zero or above.
                   bracket--;
                }
                if(bracket<=0)
                {
                  bracket=0; 
                  wk_str="";
                }else{
                  wk_str="";
                  wk_str=wk_str.PadLeft(3*bracket);
                }
                sx=sx.TrimStart();
                sx=wk_str+sx;
                sw_work.WriteLine(sx);
  
                 //カッコカウント
                if(sx.IndexOf("{")>=0)
                {
                   bracket++;
                }
            }

            sx="###################################################################";
            sw_work.WriteLine(sx);
            sx="?>";
            sw_work.WriteLine(sx);
            sw_work.Flush();
            sw_work.Close();
            sr.Close();

         
           //////////////////////////////////
           //$_SCなどを取得してGLOBALにくっつける
           //////////////////////////////////

           StreamReader sr_work=new StreamReader("cobtophp_wot.txt",Encoding.GetEncoding("Shift_JIS"));
            // gLvar collects keys "function^variable", e.g. "P100^_SC", for each shared variable a
            // function body mentions.
            Hashtable gLvar = new Hashtable();
            string   fname="";

            bracket=0;
            string wk_str3;
            while((sx=sr_work.ReadLine())!=null)
            {
                if(sx=="") continue;
                // A function line starts a new body; fname is the line without "function " and
                // "()".
                if(sx[0]=='f' && sx.IndexOf("function")>=0)
                {
                  sx=sx.Replace("function ","");
                  fname=sx.Replace("()","");
                  bracket=0;
                }else{
                  for(int i=0;i<sx.Length;i++)
                  {
                    // After each '$', characters build the name until one of the listed
                    // delimiters, where the name is tested; a name is recorded only if such a
                    // delimiter follows it on the line.
                    if(sx[i]=='$' && i+1<sx.Length )
                    {
                     wk_str="";
                     for(int j=i+1;j<sx.Length;j++)
                     {
                      if(sx[j] ==' ' || sx[j] ==',' || sx[j] =='=' || sx[j] == '['
                       || sx[j] =='"' || sx[j] =='\''|| sx[j] =='/' || sx[j] =='*' || sx[j] =='+' 
                       || sx[j] =='-' || sx[j] =='$' || sx[j] =='#' || sx[j] =='.' || sx[j] ==';' 
                       || sx[j] ==')' )
                      {
                         // Names in Hvar and the listed fixed names count as shared; names seen
                         // where fname is "", outside a function body, are not recorded.
                         if((Hvar.ContainsKey(wk_str) || wk_str=="_RD" || wk_str=="_SC" || wk_str=="_SZ_ERR"
                           || wk_str=="_End" || wk_str=="_Inv" || wk_str=="Insp_rep" || wk_str=="_TABL01") && fname!="")
                         {
                             wk_str3=fname+'^'+wk_str;
                             gLvar[wk_str3]="";
                         }
                      }else{
                          wk_str=wk_str+sx[j];
                      }
                     }
                    }
                  } 

                  //
                  if(sx.IndexOf("{")>=0)
                  {
                    bracket++;
                  }
                  if(sx.IndexOf("}")>=0)
                  {
                    bracket--;
                  }
                  // Depth back at zero ends the body, so the lines after it are outside any
                  // function.
                  if(bracket<=0)
                  {
                    bracket=0;
                    fname="";
                  }
                }
            }
            sr_work.Close();

            ////////////////////////////////////
            /// globalを付け加えて　書き直す
            ///////////////////////////////////
            StreamReader sr_work2=new StreamReader("cobtophp_wot.txt",Encoding.GetEncoding("Shift_JIS"));
            StreamWriter sw_work2=new StreamWriter("cobtophp_wox.txt",false,Encoding.GetEncoding("Shift_JIS"));

            fname="";
            int fr=0;

            string[] sz3;
            while((sx=sr_work2.ReadLine())!=null)
            {
                if(sx=="")
                {
                    sw_work2.WriteLine(sx);
                    continue;
                }
                // fr stays 1 after the first function line, so any later column-0 '{' receives the
                // globals of the function named last.
                if(sx[0]=='f' && sx.IndexOf("function")>=0)
                {
                  fname=sx.Replace("function ","");
                  fname=fname.Replace("()","");
                  fr=1;
                  sw_work2.WriteLine(sx);
                  continue;
                }
                //
                if(fr==1 && sx[0]=='{')
                {
                   // After reindenting, a '{' in column 0 was written at depth zero, like the
                   // brace that opens a function body, and that line gets " global $a,$b;"
                   // appended. Names come in Hashtable order, which is not fixed.
                   string wk_global="";
                   foreach(string key in gLvar.Keys)
                   {
                      sz3=key.Split('^');
                      if(sz3[0]==fname)
                      {
                          if(wk_global==""){
                              wk_global='$'+sz3[1];
                          }else{
                              wk_global=wk_global+",$"+sz3[1];
                          }
                      }
                   }
                   if(wk_global!="")
                   {
                      sx=sx+" global "+wk_global+";";
                   }
                }
                sw_work2.WriteLine(sx);
            }
            sw_work2.Flush();
            sw_work2.Close();
            sr_work2.Close();

            //---------------
            //ワークの出力
            //---------------
            using (StreamReader sr3 = new StreamReader("cobtophp_wox.txt",System.Text.Encoding.GetEncoding("Shift_JIS")))
            {
                // The result replaces file, and both work files are deleted afterwards.
                using (StreamWriter sw_work3 = new StreamWriter(file,false, System.Text.Encoding.GetEncoding("Shift_JIS")))
                {
                	string kk;
                	while((kk=sr3.ReadLine())!=null)
                	{
                       sw_work3.WriteLine(kk);
                	}
                    sw_work3.Close();
                    sr3.Close();

                    //---
                    //ワーク削除
                    //--
                    System.IO.File.Delete("cobtophp_wox.txt");
                    System.IO.File.Delete("cobtophp_wot.txt");
                }
            }
        }

        public static void Fread(string kbn,int ix,ref string sx)
        {
           // Only hash mode reads: Hout[ix] is cast to string, null for a missing index; "file"
           // mode ends the program and "mysql" leaves sx unchanged.
           if(Out_F=="file")
           {
               Console.WriteLine("Fread ERR! "+sx);
               Environment.Exit(1);
           }else if(Out_F=="mysql"){

           }else{
              sx=(string)Hout[ix] ;
           }
        }
        public static void Frewrite(string kbn,int ix,string sx)
        {
           // In hash mode the chunk at ix is replaced; "file" mode ends the program and "mysql"
           // does nothing.
           if(Out_F=="file")
           {
               Console.WriteLine("Frewrite ERR! "+sx);
               Environment.Exit(1);
           }else if(Out_F=="mysql"){

           }else{
               Hout[ix]=sx;
           }
        }

         public static int Fwrite(string kbn,string kbn2,string sx)
         {
             // Returns the index the line was stored under, which proc_para records for labels; 0
             // when Out_F names neither mode.
             if(Out_F=="file")
             {
                  return Fwrite_f(kbn,kbn2,sx);
             }else if(Out_F=="hash"){
                  return Fwrite_h(kbn,kbn2,sx);
             }
             return 0;
         }
 
        public static int Fwrite_f(string kbn,string kbn2,string sx)
        {
           // The first write creates the work file, overwriting any earlier one.
           if(Out_F_open==0)
           {
             Out_F_sw=new StreamWriter(Out_F_file,
             false, System.Text.Encoding.GetEncoding("Shift_JIS"));
             Out_F_open=1;
           }
            // In file mode the returned index is 1 on every call.
            int ix=0;
            ix++;

            // File mode escapes each '"' as \" and turns '~' into a space; hash mode only does the
            // latter.
            if(sx.IndexOf("\"")>=0)
            {
                sx=sx.Replace("\"","\\\"");
            }
            if(sx.IndexOf("~")>=0)
            {
                sx=sx.Replace("~"," ");
            }
  
            Out_F_sw.Write(sx+Out_F_sw.NewLine);
            return ix;
        }

        public static int Fwrite_h(string kbn,string kbn2,string sx)
        {
            if(sx.IndexOf("~")>=0)
            {
                sx=sx.Replace("~"," ");
            }

            //
            int ix=CodeEmitter.Pcnt;
            // The chunk goes in at the current Pcnt, which then moves on, so indices run 0, 1, 2
            // in write order and Ftext_h replays them in that order.
            Hout[CodeEmitter.Pcnt]=sx;
            CodeEmitter.Pcnt++;

            //
           return ix;
        }
         /// <summary>
         /// Looks a token up in Hvar and, when found, copies the descriptor into val and the shared
         /// fields Level to Scale. A leading '$' is dropped and, when the key holds '[' and ']',
         /// only the text before the first '[' is used, so "$AB[0][1]" looks up "AB". Clearing
         /// comes first, so after a miss the fields read "" and -1 and val is unchanged; an empty
         /// key throws on key[0].
         /// </summary>
         public static bool Hvarsh(string key,ref string val)
         {
             //Hvar[key]=val;  ^_項目名 Lv|Pic|Redf|Ocurs|Oya|Offs|Keta|Kes
             string   name=key;
             _Ocurs_set=ParentItem=_Ocurs=_Redf=PictureClause=Level="";
             Scale=_Keta=_Offs=-1;//とりあえずこの数字を挿入

             ////　変数の[]を除外する　配列対策
             if(key[0]=='$')
             {
                key=key.Remove(0,1);
                name=key;
             }
             if(key.IndexOf("[")>=0 && key.IndexOf("]")>=0)
             {
                 string[] sz5;
                 sz5=key.Split(new char[] {'['},StringSplitOptions.RemoveEmptyEntries); 
                 name=sz5[0];
             }

             //
             if(!Hvar.ContainsKey(name))   return false; //var以外


             val=(string)Hvar[name];
             string[] sz3;
             sz3=val.Split('|'); 
             Level=sz3[0];
             PictureClause=sz3[1];
             _Redf=sz3[2];
             _Ocurs=sz3[3];
             ParentItem=sz3[4];
             _Ocurs_set=sz3[5];
             // The seventh to ninth fields must be integers, or int.Parse throws FormatException.
             _Offs=int.Parse(sz3[6]);
             _Keta=int.Parse(sz3[7]);
             Scale=int.Parse(sz3[8]);

             return true;
         }
         

    }
}
