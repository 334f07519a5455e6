/*
 * Turns an Intel HEX firmware file into a text-and-binary package file and a small check file,
 * reading the input twice. Check_Length reads it first, builds All_Length with one eight-digit hex
 * byte count per end record, and creates the Mem_Map objects that the second pass fills through
 * Set_Change_Binary. ConvertHexToBinary then reads it again: '!' and '%' lines are copied out as
 * text, and each ':' record goes through Analysis_FileDataRecord, which sets the shared flags and
 * address offsets. Each end record flushes the current memory block as raw bytes after its header
 * line, and a line starting with any other character closes the package and writes a 16-bit byte
 * sum of it to FirmCheck.bin. Any error passed to Error_Check ends the process.
 */
using System;
using System.IO;
using ConsoleApplication1;


/// <summary>
/// All parsing state lives in instance fields shared by ConvertHexToBinary, Check_Length and the
/// helpers; All_Length, the offsets and the flags keep their values from one call to the next.
/// </summary>
class HexFileConverter
{
    //--------------
    //定数
    private const string D_HEX_RECORD_DATA = "00";
    /// <summary>
    /// Record types are matched against the two hex characters of a record's type field, so these
    /// codes must stay two-digit strings.
    /// </summary>
    private const string D_HEX_RECORD_END = "01";
    private const string D_HEX_RECORD_ADDR = "02";
    private const string D_HEX_RECORD_LINEAR = "04";
    private const string D_HEX_RECORD_ST_LINEAR = "05";     //起動リニアアドレスレコード
    /// <summary>
    /// These codes share their values with Check_Record's return codes, 4 for a type 04 record and
    /// 2 for a type 02 record, which Check_Length compares with D_REC_DATA_ADDR_SIZE and
    /// D_REC_DATA_NUM_SIZE; changing any one of them breaks that match.
    /// </summary>
    private const int ERR_LENGTH = 4;
    private const int ERR_NAME = 3;
    private const int ERR_BUFF = 2;
    /// <summary>
    /// The first character of a line chooses its handling: '!' starts a command section, '%' lines
    /// follow it, ':' is a HEX record, and any other non-empty line ends the output.
    /// </summary>
    private const char D_HEX_MARK_PERCENT = '%';
    private const char D_HEX_MARK_COMMENT = '!';
    private const char D_HEX_MARK_DATA = ':';
    /// <summary>
    /// Positions count from a record whose colon has been removed: length, address and type take
    /// digits 0 to 7, so data or an address value starts at 8.
    /// </summary>
    private const int D_REC_DATA_DATA_POS = 8;
    private const int D_REC_DATA_SEG_ADDR_POS = 8;
    private const int D_REC_DATA_ADDR_SIZE = 4;
    private const int D_REC_DATA_ST_ADDR_SIZE = 8;
    /// <summary>
    /// Multiplied by 4 this gives 8, the digit count of one All_Length entry.
    /// </summary>
    private const int D_REC_DATA_WR_ADDR_POS = 2;
    private const int D_REC_DATA_NUM_SIZE = 2;         //レコード長のサイズ
    /// <summary>
    /// Radix passed to Convert for every hex parse and every hex format in this class.
    /// </summary>
    private const byte D_CHANGE_HEX_VALUE = 16;
    private const int D_BIT_SHIFT_4 = 4;
    private const int D_BIT_SHIFT_16 = 16;

    private string F_name = "";
    private string start_addr = "";     //バイナリにかきこむスタートアドレスの値を格納する変数
    private string start_addr2 = "";    //バイナリに書き込むスタートアドレスのサイズを格納する変数
    private string dat_length = "";     //スタートアドレス書き込み時のデータ長を格納する変数
    private string All_Length = "";     //全体のバイナリのサイズを格納する変数
    /// <summary>
    /// True only when the file name was typed at the console prompt; then ConvertHexToBinary prints
    /// a running record count.
    /// </summary>
    private bool rec_result = true;

    /// <summary>
    /// Set by an end record in Analysis_FileDataRecord and cleared after that block is written, so
    /// the flush runs once per end record.
    /// </summary>
    private bool data_end_record;       //エンドレコードの値格納
    /// <summary>
    /// Absolute address of a block's first data byte, caught by Set_Change_Binary only while
    /// linear_flg is set, and written as the block's start address in its header.
    /// </summary>
    private uint str_addr = 0x00000000; //開始アドレス格納変数
    private uint g_now_addr = 0x00000000;  //現在アドレス格納変数
    /// <summary>
    /// Added to each record's 16-bit address in Set_Change_Binary; a 04 record sets it to its value
    /// shifted up 16 bits, and a 02 record sets it to g_offset_upper plus its segment times 16.
    /// </summary>
    private uint g_offset = 0x00000000;    //データレコードのその他の行にかかれてるアドレス
    private uint g_offset_upper = 0x00000000;  //上位16bitのオフセットを格納
    //フラグ類
    private bool data_path;             //データレコードかどうか
    /// <summary>
    /// Decides in Set_Change_Binary whether a record is stored in the memory map or only has its
    /// length added to the caller's total; many branches set it just before calling.
    /// </summary>
    private bool for_write_data;        //バイナリに書き込むかどうか
    /// <summary>
    /// Set by a 04 record; while it is set, Set_Change_Binary copies each computed address into
    /// str_addr.
    /// </summary>
    private bool linear_flg;            //リニアフラグ
    /// <summary>
    /// Set by a 02 record; in the data branch of ConvertHexToBinary it is checked before linear_flg
    /// and is only cleared.
    /// </summary>
    private bool seg_addr_flg;          //セグメントフラグ
    /// <summary>
    /// Armed in the data branch after a 04 record so that the record after it is stored by the
    /// first checks of that branch.
    /// </summary>
    private bool rec_data_04_handle;    //リニア処理のためのフラグ

    /// <summary>
    /// Fixed amount added to g_snd_prg_size for each block flushed at an end record.
    /// </summary>
    private int g_snd_byte_file = 20000000;

    /// <summary>
    /// Index of the Mem_Map block being filled; each end record marks it complete and moves on to
    /// the next index.
    /// </summary>
    private int g_now_memmap_block = 0; //現在処理しているメモリブロック
    /// <summary>
    /// Index into g_mem used by every Mem_Map lookup in this class, which selects the map in slot
    /// 1.
    /// </summary>
    private int firm_mode = 1;
    /// <summary>
    /// Number of blocks each Mem_Map is created with, and the count ReSet_MemBlockInfo walks.
    /// </summary>
    private int g_mem_block_num = 8;  // メモリブロックの数

    private int g_snd_prg_size = 0; //アドレス＋数値(デバイスを開いた時に同時に送信する数値)

    // 各メモリ情報を初期化
    private uint binary_block_size = 0x00000000;    //バイナリに書き込むデータ量格納
    /// <summary>
    /// Running size of the current block after the last stored record; at an end record it sizes
    /// the output buffer and is checked against the All_Length entry.
    /// </summary>
    private uint all_bin;   //全体の量を格納


    //次アドレスのチェックサムを計算するための変数
    private UInt16 CheckSum;

    // メモリブロック初期化
    private Mem_Map g_mem_boot = null;          // ブートメモリ
    /// <summary>
    /// Both maps are created in Check_Length and placed in g_mem; every later read or write goes
    /// through g_mem[1], which holds g_mem_firm.
    /// </summary>
    private Mem_Map g_mem_firm = null;          // Firmメモリ

    // メモリ情報配列    
    private object[] g_mem;

    //--------------
    //アドレスレコード
    private bool Hex_RecordAddr_Func(ref string addr_record)
    {
        string str_offset = "";     //ストリングアドレスを格納
        uint pre_ptr = 0;        //前回アドレスを格納
        bool ret_result = true;     //セグメントのセット成功かどうかを判別

        //計算する
        try
        {
            str_offset = addr_record.Substring(D_REC_DATA_SEG_ADDR_POS, D_REC_DATA_ADDR_SIZE);       //変換して格納
            pre_ptr = Convert.ToUInt32(str_offset, D_CHANGE_HEX_VALUE);     //アドレスオフセット
            // The four segment digits are shifted left by 4 and added to the last linear base; for
            // example segment 1000 with no earlier 04 record gives g_offset 0x10000.
            g_offset = g_offset_upper + (pre_ptr << D_BIT_SHIFT_4);      //処理上のアドレスオフセットの値
        }
        catch (Exception ex)                        //エラー発生時
        {
            // A record too short for the substring or holding non-hex digits lands here; the
            // message goes to the console and g_offset keeps its previous value.
            ret_result = false;
            Console.WriteLine("{0} Exception caught.", ex);
        }
        return ret_result;                          //関数を呼び出し元に返す
    }

    //--------------
    //リニアアドレスレコード
    private bool Hex_RecordAddrLinear_Func(ref string addr_record)
    {
        string str_offset_upper = "";       //リニアアドレスを格納
        uint pre_ptr = 0;                //リニアアドレスを格納(加工後)
        bool ret_result = true;             //リニアの値セット成功かどうかを判別

        //計算する
        try
        {
            str_offset_upper = addr_record.Substring(D_REC_DATA_DATA_POS, D_REC_DATA_ADDR_SIZE);         //コロンなど抜いたレコードリストからフィルターで撮る
            pre_ptr = Convert.ToUInt32(str_offset_upper, D_CHANGE_HEX_VALUE);       //16進数から数値に変換して格納
            // For example upper digits 0800 give 0x08000000; g_offset_upper keeps this base so a
            // later 02 record adds its segment on top of it.
            g_offset = pre_ptr << D_BIT_SHIFT_16;                               //シフト演算 16bit上にあげる
            g_offset_upper = g_offset;                              //記録を取る
        }
        catch (Exception ex)
        {
            ret_result = false;
            Console.WriteLine("{0} Exception caught.", ex);
        }
        return ret_result;
    }

    //--------------
    //起動アドレスレコード格納関数
    private bool Hex_StLinearAddr_Func(ref string addr_record)
    {
        // Type 05 record. Eight hex digits at position 8 go to g_now_addr.
        string st_addr = "";    //ストリングアドレスを格納
        bool ret_result = true;     //リニア起動アドレスの値セット成功 & 失敗を判別

        //計算する
        try
        {
            st_addr = addr_record.Substring(D_REC_DATA_DATA_POS, D_REC_DATA_ST_ADDR_SIZE);
            g_now_addr = Convert.ToUInt32(st_addr, D_CHANGE_HEX_VALUE);
        }
        catch (Exception ex)
        {
            ret_result = false;
            Console.WriteLine("{0} Exception caught.", ex);
        }

        return ret_result;
    }



    //--------------
    //データレコード格納関数
    private bool Analysis_FileDataRecord(ref string data_record)
    {
        bool ret_result = true;     //失敗か成功かを判別
        // The record arrives without its colon, so the type field is at index 6; a string shorter
        // than 8 characters throws here, outside any try.
        string rec_type = data_record.Substring(6, 2);  //ファイルのレコードタイプ部分を取得

        // Besides the return value, each case sets for_write_data and the flags that
        // ConvertHexToBinary reads next; a type not listed leaves for_write_data unchanged and
        // returns true.
        switch (rec_type)
        {
            case D_HEX_RECORD_DATA:
                {
                    for_write_data = true;  //バイナリ書き込みを可能に
                    break;
                }
            case D_HEX_RECORD_ADDR:
                {
                    for_write_data = false;  //バイナリ書き込みを不可能に

                    seg_addr_flg = true;

                    ret_result = Hex_RecordAddr_Func(ref data_record);
                    // Every 02 record returns false whatever the parse gave, so a parse failure
                    // shows only as the console message.
                    ret_result = false;
                    break;
                }
            case D_HEX_RECORD_LINEAR:
                {
                    for_write_data = false;
                    linear_flg = true;

                    ret_result = Hex_RecordAddrLinear_Func(ref data_record);
                    // As with 02, every 04 record returns false.
                    ret_result = false;

                    break;
                }
            case D_HEX_RECORD_ST_LINEAR:
                {
                    ret_result = Hex_StLinearAddr_Func(ref data_record);
                    // A 05 record returns true whether or not its address parsed.
                    ret_result = true;
                    for_write_data = false;

                    break;
                }

            case D_HEX_RECORD_END:
                {

                    // Moves the current block from written to staged; the flush in
                    // ConvertHexToBinary then marks it complete.
                    Hex_EndRecord_Format(firm_mode);

                    data_end_record = true;


                    for_write_data = false;

                    ret_result = true;

                    break;
                }

        }
        return ret_result;
    }

    //--------------
    //アドレスレコード読み込み
    //返り値は基本的には常にtrue
    private bool Hex_RecordAddr_Func(string addr_record)
    {
        string str_offset = "";     //ストリングアドレスを格納
        uint pre_ptr = 0;           //前回アドレスを格納
        bool ret_result = true;     //セグメントのセット成功かどうかを判別

        //計算する
        try
        {
            str_offset = addr_record.Substring(D_REC_DATA_SEG_ADDR_POS, D_REC_DATA_ADDR_SIZE);       //変換して格納
            pre_ptr = Convert.ToUInt32(str_offset, D_CHANGE_HEX_VALUE);     //アドレスオフセット
            g_offset = g_offset_upper + (pre_ptr << D_BIT_SHIFT_4);      //処理上のアドレスオフセットの値
        }
        catch (Exception ex)                        //エラー発生時
        {
            ret_result = false;
            Console.WriteLine("{0} Exception caught.", ex);
        }
        return ret_result;                          //関数を呼び出し元に返す
    }

    //--------------
    //データレコードの長さを格納する関数
    private void Check_Length(ref string path, ref string All_Length)
    {
        string sRead;
        int mem_size;
        // now_size sums the data record lengths read so far and pre_size holds that sum at the
        // last end record, so their difference is one block's byte count.
        uint now_size = 0;          //現在のサイズ
        uint pre_size = 0;          //前のアドレスサイズ

        //-----
        //変数を初期化
        for_write_data = false;
        data_path = false;

        //-- 以下情報の初期化 -------
        FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        // This pass reads the whole file before ConvertHexToBinary opens it a second time.
        StreamReader sr = new StreamReader(fs);

        //メモリ情報初期化
        g_mem_boot = new Mem_Map(g_mem_block_num);
        g_mem_firm = new Mem_Map(g_mem_block_num);

        // 仮のメモリブロック番号
        g_now_memmap_block = 0;
        // メモリ情報初期化
        g_mem = new Object[2];
        // Placing the Mem_Map objects here replaces the boxed uint values ConvertHexToBinary put
        // in g_mem, so casts of g_mem[1] in Set_Change_Binary work from this point on.
        g_mem[0] = g_mem_boot;
        g_mem[1] = g_mem_firm;

        while (true)
        {
            sRead = sr.ReadLine();    //１行ずつ読み込む
            if (sRead != null)
            {
                if (sRead != "")
                {
                    //--------
                    //-- ファイル解析 ---
                    switch (sRead[0])
                    {
                        //コメント or Pコマンド
                        case D_HEX_MARK_COMMENT:
                            {
                                break;
                            }
                        //Iコマンド
                        case D_HEX_MARK_PERCENT:
                            {
                                break;
                            }
                        //データ
                        case D_HEX_MARK_DATA:
                            {
                                int rec_type;
                                string block_length;
                                int res;
                                uint b_cnt;

                                //レコードチェック
                                rec_type = Check_Record(ref sRead, ref now_size);


                                //アドレスレコードは何もしない
                                if ((rec_type == 5) || (rec_type == D_REC_DATA_ADDR_SIZE) || (rec_type == D_REC_DATA_NUM_SIZE))
                                {
                                    // Types 05, 04 and 02 come back as 5, 4 and 2 and add nothing
                                    // to the count.
                                    ;
                                }
                                //エンドレコードと baseデータを取る
                                else if ((rec_type == 1) || ((rec_type == D_REC_DATA_NUM_SIZE) && data_path))
                                {
                                    // At an end record the sum since the previous end record
                                    // becomes one entry; for example 26 records of 16 bytes give
                                    // 416, stored as "000001a0;".
                                    res = (int)(now_size - pre_size);   //差をとって前回のアドレスを格納
                                    pre_size = now_size;                //差をとって今回のアドレスを格納
                                    block_length = UIntToStr((uint)res);        //int型から文字列型変換

                                    for (int i = block_length.Length; i < 8; i++)
                                    {
                                        block_length = "0" + block_length;              //int長さが足りなかったらサイズを足す
                                    }

                                    // One entry per end record in file order; ConvertHexToBinary
                                    // takes them from the front, one per block header.
                                    All_Length = All_Length + block_length + ";";
                                }
                                else
                                {
                                    // Every record Check_Record returns 0 for, type 00 and any
                                    // type it does not list, lands here.
                                    mem_size = 0x00000001;
                                    b_cnt = 0x00000000;             //初期化
                                    // pre_addr holds the length, address and type digits; with
                                    // for_write_data false, Set_Change_Binary only adds the length
                                    // to b_cnt and stores nothing.
                                    string pre_addr = sRead.Substring(1, 8);

                                    for_write_data = false;
                                    sRead = sRead.Substring(1, D_REC_DATA_NUM_SIZE); //レコード長を切り取り
                                    // now_size grows by the record length, the same count that
                                    // binary_block_size gains through b_cnt.
                                    int rec_length = Convert.ToInt32(sRead, D_CHANGE_HEX_VALUE);  //数値化
                                    b_cnt = 0x00000000;                 //変数初期化

                                    //今回書き込むサイズ
                                    Set_Change_Binary(pre_addr, ref b_cnt, mem_size);

                                    //実際に書き込むサイズ
                                    binary_block_size += b_cnt;

                                    //結果、サイズを変数に格納
                                    Pic_Sum(ref now_size, (uint)rec_length);

                                    data_path = true;

                                }
                                break;
                            }
                        //いちばん下の行
                        default:
                            {
                                break;
                            }

                    }
                }
            }
            else
            {
                break;
            }
        }


        //変数の初期化

        for_write_data = true;  //書き込み可能に
        fs.Close();

    }

    //--------------
    //バイナリ変換処理
    public bool ConvertHexToBinary(ref string file_name, ref string TempPath)
    {
        // メモリ情報配列    
        uint Tmp_cnt = 0x00000000;
        uint Tmp_cnt2 = 0x00000001;
        System.Text.Encoding enc = System.Text.Encoding.GetEncoding("ASCII");

        // These boxed uints fill g_mem only until Check_Length replaces them with Mem_Map objects;
        // a Mem_Map cast before that call would throw InvalidCastException.
        g_mem = new Object[2];                  ////ブートCとファームC(現在処理しているメモリクラス)の中身を代入
        g_mem[0] = Tmp_cnt;                     ////
        g_mem[1] = Tmp_cnt2;


        bool ret_result = false;        //処理成功・結果を格納
        uint full_Size_crnt = 0x00000000;
        // Kind of the last handled line: 2 before any, 0 after a '!' or '%' line, 1 after a ':'
        // record; it chooses between the block-header branch and the data branch.
        int pre_crnt_flg = 2;

        byte[] CR = { 0x0d, 0x0a };
        byte[] CRxNumber = { 0x0d, 0x0a, 0x0d, 0x0a };
        byte[] COMMAND = {0x23, 0x63, 0x6F, 0x6D, 0x6D, 0x61, 0x6E, 0x64,  // # c o m m a n d
            0x0d, 0x0a    // CR LF
                };
        byte[] END = {0x23, 0x65, 0x6E, 0x64, 0x0d, 0x0a                // # e n d CR LF
                };
        byte[] END_stroke = { 0x20, 0x26 }; // " "/&"
        // STROKE is written before a block's start address and END2 after its flushed bytes; EOF
        // follows END at the terminating line.
        byte[] STROKE = { 0x23, 0x62, 0x69, 0x6E, 0x20, 0x24 };
        byte[] END2 = { 0x0d, 0x0a, 0x0d, 0x0a, 0x23, 0x65, 0x6E, 0x64, 0x0d, 0x0a };
        byte[] EOF = { 0x23, 0x45, 0x4F, 0x46 };



        // 返り値用変数の宣言
        string input_filename = "";
        string str_cutting = "";    //切り取り用変数
        string record_data = "";    //データを変換時に利用するための変数


        //入力用のファイルと出力用のファイルのストリームの宣言
        FileStream fs;
        StreamReader sr;
        FileStream fs1;
        BinaryWriter bw1;
        FileStream fs3;
        BinaryWriter bw;

        //汎用変数を宣言
        string str = "";                //ファイルから読み込んだデータを格納するための変数
        int mem_mode = 0x00;
        uint iAddrNum = 0x00;
        int AddrSpaceFlag = 0x00;
        int AddrKey = 0x00;
        string bin_length = "0x00000001";
        string strTemp = "";

        //コマンド実行されたかどうかの判別
        if (file_name != "")
        {
            // False when a name was passed in, which turns off the per-record count printed later.
            rec_result = false;

            //ファイル名処理
            input_filename = file_name;

            //出力ファイル名（予定）から拡張子を抜いたものを格納
            string file_only = Path.GetFileName(input_filename);
            F_name = file_only;
            str_cutting = Cut_Line(ref file_only, file_only.Length - 5, 5);
            // The name that is opened loses the trailing blanks of Program's join, as Windows
            // drops them when it opens a path.
            input_filename = input_filename.TrimEnd();

        }
        else                                        //コマンド実行されていなかった場合
        {
            rec_result = true;

            //起動コマンドのガイダンス
            Console.Write("Firmのファイル名を入力してください\n");

            //変数に格納
            str_cutting = Console.ReadLine();
            F_name = str_cutting;

            //読み込む予定のファイル名を格納
            input_filename = str_cutting + ".HEX";

        }
        //ファイルの読み込み
        load_File(ref input_filename);

        // Must run before the second pass: it fills All_Length and puts into g_mem the Mem_Map
        // objects that every Set_Change_Binary call casts.
        Check_Length(ref input_filename, ref All_Length);     //全体の長さを計る
        //アドレスサイズを大文字にする
        strTemp = "";
        // Upper-cases every digit so each entry matches bin_length, which is upper-cased the same
        // way before the length comparison.
        for (int i = 0, j = All_Length.Length; i < j; i++)
        {
            str = All_Length.Substring(i, 1);
            strTemp += SmallToBig(ref str);
        }
        All_Length = strTemp;
        //-------
        //本処理
        //チェックサムの計算 : 初期化
        CheckSum = 0x0000;

        //ファームウェアファイル
        fs = new FileStream(input_filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        // A second, separate reader over the same file; nothing from the first pass's reader is
        // reused.
        sr = new StreamReader(fs);

        //チェックサム計算用バイナリファイル：作成
        string firmcheck_bin = TempPath + "FirmCheck.bin";
        fs1 = new FileStream(firmcheck_bin, FileMode.Create, FileAccess.ReadWrite);
        fs1.Close();
        // TempPath is joined by plain concatenation, so it needs its trailing separator; each
        // output file is created or truncated, closed, then reopened for its writer.
        bw1 = new BinaryWriter(File.Open(firmcheck_bin, FileMode.OpenOrCreate, FileAccess.Write));

        //実行処理用バイナリファイル：新規作成・上書き
        string write_bin = TempPath + "binary_firmware.bin";
        fs3 = new FileStream(write_bin, FileMode.Create, FileAccess.ReadWrite);
        fs3.Close();
        bw = new BinaryWriter(File.Open(write_bin, FileMode.OpenOrCreate, FileAccess.Write));

        // バイナリファイル作成処理
        using (bw)
        {
            // The using block disposes bw after the loop even when the terminating line has
            // already closed it.
            while (true)
            {
                str = sr.ReadLine();    //１行ずつ読み込む
                if (str != null)
                {
                    if (str != "")
                    {
                        //--------
                        //-- ファイル解析 ---
                        switch (str[0])
                        {
                            //コメント or Pコマンド
                            case D_HEX_MARK_COMMENT:              //Pコマンド
                                {
                                    // A '!' line sets the state to 0, so the next ':' record is
                                    // handled as a block header, and AddrKey = 1 lets the first
                                    // '%' line after it reach the check file.
                                    pre_crnt_flg = 0;   //フラグ
                                    AddrKey = 1;    //特殊アドレス存在

                                    bw.Write(COMMAND);           //バイナリに書き込む
                                    var tmp = enc.GetBytes(str);
                                    bw.Write(tmp);
                                    bw.Write(CR);


                                    bw1.Write(tmp);
                                    bw1.Write(CR);
                                    continue;

                                }
                            //Iコマンド
                            case D_HEX_MARK_PERCENT:
                                {
                                    // After a ':' record a '%' line starts a new command section
                                    // with its own COMMAND marker; after '!' or '%' it is written
                                    // bare; as the file's first line, in state 2, it is not
                                    // written.
                                    if (pre_crnt_flg == 1)   //一周以上するときはチェック
                                    {
                                        bw.Write(COMMAND);
                                        var tmp = enc.GetBytes(str);
                                        bw.Write(tmp);
                                        bw.Write(CR);
                                    }
                                    else if (pre_crnt_flg == 0)    //1周目
                                    {
                                        var tmp = enc.GetBytes(str);
                                        bw.Write(tmp);
                                        bw.Write(CR);
                                        if (AddrKey == 1)
                                        {
                                            bw1.Write(tmp);
                                            bw1.Write(CR);
                                            // AddrKey moves to 2, so only the first '%' line after
                                            // each '!' line is copied to the check file.
                                            AddrKey = 2;
                                        }
                                    }
                                    pre_crnt_flg = 0;
                                    continue;

                                }
                            //Dコマンド = データ保持命令
                            case D_HEX_MARK_DATA:
                                {
                                    //不要データ削除部
                                    Cut_Line(ref str, str.Length - 2, 2);      //チェックサム削除
                                    // Cut_Line also changes str through its ref argument, so after
                                    // these two calls str holds only the length, address, type and
                                    // data digits.
                                    str = Cut_Line(ref str, 0, 1);
                                    //-------------


                                    string chk_data = str;
                                    //データがある行をレコードの切り分ける関数に格納
                                    //-------------
                                    ret_result = Analysis_FileDataRecord(ref chk_data);

                                    // Runs once per end record: the block built by
                                    // Set_Change_Binary is checked against the count from
                                    // Check_Length and written out as raw bytes.
                                    if (data_end_record)
                                    {
                                        mem_mode = 0x00000001;
                                        int ct = 0x00000000;
                                        uint start = 0x00000000;


                                        ct = Convert.ToInt32(all_bin);   //サイズ
                                        byte[] buffer = new byte[ct];

                                        //データサイズを打ち上げ
                                        bin_length = UIntToStr(all_bin);

                                        //アドレスの長さを８バイトにする
                                        for (int i = bin_length.Length; i < 8; i++)
                                        {
                                            bin_length = "0" + bin_length;
                                        }

                                        //大文字にする
                                        strTemp = "";
                                        for (int i = 0, j = bin_length.Length; i < j; i++)
                                        {
                                            string str_char = bin_length.Substring(i, 1);
                                            strTemp += SmallToBig(ref str_char);
                                        }
                                        bin_length = strTemp;

                                        //サイズデータを照合
                                        if (bin_length != dat_length)
                                        {
                                            // A mismatch ends the process through Error_Check
                                            // before any byte of the block is written.
                                            Error_Check(ERR_LENGTH);
                                        }

                                        Mem_Map g_mem_work = (Mem_Map)g_mem[mem_mode];
                                        // Copies ct bytes of the current block, from offset 0,
                                        // into buffer, and the whole buffer goes to the package.
                                        g_mem_work.GetMemMapData(ref buffer, (int)start, ct, g_now_memmap_block);     //サイズごとにスタート位置を調整して
                                        bw.Write(buffer);

                                        if (ret_result)
                                        {
                                            // g_snd_prg_size grows by the fixed g_snd_byte_file
                                            // per block, not by the block's size.
                                            g_snd_prg_size += g_snd_byte_file;
                                            start += (uint)g_snd_byte_file;
                                        }
                                        else
                                        {
                                            Error_Check(ERR_NAME);
                                            fs.Close();
                                            sr.Close();
                                            fs3.Close();
                                            bw.Close();
                                        }

                                        if (ret_result)
                                        {
                                            g_mem_work.SetUseStatus(g_now_memmap_block, Mem_Map.D_MEMMAP_USE_COMP);
                                            // The block is marked complete and the index advances,
                                            // so later records go to the next block.
                                            g_now_memmap_block++;
                                            bw.Write(END2);
                                            // Cleared so that the flush is not repeated on the
                                            // next record.
                                            data_end_record = false;
                                        }
                                    }
                                    record_data = str;
                                    //同一処理
                                    if (pre_crnt_flg == 1)
                                    {
                                        // After a 04 record the next record is stored from
                                        // chk_data and the loop continues at once, so pre_crnt_flg
                                        // stays 1 and full_Size_crnt is not advanced.
                                        if (rec_data_04_handle && for_write_data)
                                        {
                                            mem_mode = 0x00000001;
                                            iAddrNum = 0x00;
                                            for_write_data = true;

                                            Set_Change_Binary(chk_data, ref iAddrNum, mem_mode);

                                            Cut_Line(ref record_data, 0, D_REC_DATA_SEG_ADDR_POS);
                                            rec_data_04_handle = false;

                                            continue;
                                        }

                                        if (rec_data_04_handle && !for_write_data)
                                        {
                                            mem_mode = 0x00000001;
                                            iAddrNum = 0x00;
                                            for_write_data = true;
                                            // If that next record is not a data record,
                                            // for_write_data is forced true, so Set_Change_Binary
                                            // parses it and stores it in the map unless its type
                                            // is 02.
                                            Set_Change_Binary(chk_data, ref iAddrNum, mem_mode);
                                            rec_data_04_handle = false;
                                        }

                                        // A 02 record only clears its flag; a 04 record arms
                                        // rec_data_04_handle for the record after it and clears
                                        // linear_flg, so later data no longer updates str_addr.
                                        if (seg_addr_flg)
                                        {
                                            seg_addr_flg = false;
                                        }
                                        else if (linear_flg)
                                        {
                                            rec_data_04_handle = true;
                                            linear_flg = false;
                                        }

                                        // Data records reach here with for_write_data true from
                                        // Analysis_FileDataRecord and are stored at g_offset plus
                                        // their address; 02, 04, 05 and end records set it false
                                        // and are skipped.
                                        if (for_write_data)
                                        {
                                            mem_mode = 0x00000001;
                                            uint sum_num = 0x00000000;
                                            Set_Change_Binary(record_data, ref sum_num, mem_mode);

                                            Cut_Line(ref record_data, 0, D_REC_DATA_SEG_ADDR_POS);
                                        }

                                    }
                                    //初回処理
                                    else if (pre_crnt_flg == 0)
                                    {
                                        // The first ':' record after '!' or '%' lines is the block
                                        // header; when it is a 04 record the line after it is read
                                        // and stored here, and its absolute address, caught in
                                        // str_addr while linear_flg is still set, becomes
                                        // start_addr.
                                        if (linear_flg)
                                        {
                                            AddrSpaceFlag = 0x00000001;
                                            uint str_addr_work = g_offset_upper;
                                            // for_write_data is false here, so this call only adds
                                            // the record length to str_addr_work, which is not
                                            // used.
                                            Set_Change_Binary(chk_data, ref str_addr_work, AddrSpaceFlag);

                                            str = sr.ReadLine();
                                            // Only the colon is removed; the checksum digits stay
                                            // at the end, but Set_Change_Binary reads only as many
                                            // data bytes as the length field gives, so they are
                                            // ignored.
                                            record_data = Cut_Line(ref str, 0, 1);
                                            mem_mode = 0x00000001;
                                            for_write_data = true;
                                            Set_Change_Binary(record_data, ref iAddrNum, mem_mode);

                                            // Lower-case hex without padding; for example
                                            // 0x08000000 gives "8000000".
                                            start_addr = Convert.ToString(str_addr, D_CHANGE_HEX_VALUE);
                                            linear_flg = false;

                                        }


                                        // The header written from here is END, STROKE, the
                                        // eight-digit start address, END_stroke, the eight-digit
                                        // byte count and two CR LF pairs.
                                        bw.Write(END);           //バイナリに書き込む



                                        //バイナリ書き込み用の変数初期化
                                        dat_length = "";
                                        //サイズを格納
                                        dat_length = All_Length.Substring(0, D_REC_DATA_WR_ADDR_POS * 4);       //文字列切り取り処理
                                        // Removes the entry with its ';' (9 characters), so each
                                        // block header uses exactly one entry; with fewer entries
                                        // than headers the Substring above throws.
                                        All_Length = Cut_Line(ref All_Length, 0, 9);
                                        //格納終



                                        bw.Write(STROKE);           //バイナリに書き込む

                                        //ストリング変数初期化
                                        start_addr2 = "";

                                        strTemp = "";
                                        for (int i = 0, j = start_addr.Length; i < j; i++)
                                        {
                                            str = start_addr.Substring(i, 1);
                                            strTemp += SmallToBig(ref str);
                                        }
                                        start_addr = strTemp;
                                        string work = start_addr;
                                        //アドレスの長さを８バイトにする
                                        for (int i = work.Length; i < 8; i++)
                                        {
                                            // Pads to eight digits, two zeros at a time while the
                                            // length is even and one zero when it is odd; "10000"
                                            // becomes "010000" then "00010000", and "8000000"
                                            // becomes "08000000".
                                            if (work.Length % 2 == 0)
                                            {
                                                work = "00" + work;
                                                i++;
                                            }
                                            else
                                            {
                                                // Moving the first digit behind a new "0" amounts to
                                                // prepending one zero.
                                                string str_data = "0";
                                                str_data += work.Substring(0, 1);
                                                work = Cut_Line(ref work, 0, 1);
                                                work = str_data + work;
                                            }
                                        }

                                        //スタートアドレスに格納して補正
                                        start_addr2 = "";
                                        start_addr2 = work;//変数start_addrを補正したstart_addr2に格納

                                        //バイナリ書き込み
                                        var tmp = enc.GetBytes(start_addr2);       //スタートアドレスの変数をバイナリ化
                                        bw.Write(tmp);

                                        bw.Write(END_stroke);           //バイナリに書き込む

                                        //バイナリ書き込み
                                        tmp = enc.GetBytes(dat_length);
                                        bw.Write(tmp);

                                        bw.Write(CRxNumber);           //バイナリに書き込む

                                        for_write_data = false;


                                        //エラー発生時
                                        if (for_write_data)
                                        {
                                            Error_Check(99);

                                            bw.Close();
                                        }

                                    }
                                    else if (pre_crnt_flg == 2)    //最終2周目処理
                                    {
                                        // State 2 means the file starts with a ':' record and no
                                        // '!' or '%' line; this record goes to Set_Change_Binary
                                        // with for_write_data as Analysis_FileDataRecord left it,
                                        // and the next line is then stored with colon and checksum
                                        // removed.
                                        mem_mode = 0x00000001;
                                        iAddrNum = 0x00;
                                        Set_Change_Binary(record_data, ref iAddrNum, mem_mode);

                                        str = sr.ReadLine();
                                        record_data = Cut_Line(ref str, 0, 1);

                                        Cut_Line(ref record_data, record_data.Length - 2, 2);
                                        mem_mode = 0x00000001;
                                        uint num = 0x00;
                                        for_write_data = true;
                                        Set_Change_Binary(record_data, ref num, mem_mode);

                                        start_addr = Convert.ToString(str_addr, D_CHANGE_HEX_VALUE);        //バイナリの先頭数値部分を変換して格納
                                        dat_length = "";

                                        dat_length = All_Length.Substring(0, D_REC_DATA_WR_ADDR_POS * 4);       //文字列切り取り処理
                                        All_Length = Cut_Line(ref All_Length, 0, 9);


                                        // Same header as the state-0 branch but without the END
                                        // marker before it.
                                        bw.Write(STROKE);           //バイナリに書き込む

                                        //----------------
                                        //最終アドレスの処理
                                        //変数初期化
                                        start_addr2 = "";

                                        strTemp = "";
                                        for (int i = 0, j = start_addr.Length; i < j; i++)
                                        {
                                            str = start_addr.Substring(i, 1);
                                            strTemp += SmallToBig(ref str);
                                        }
                                        start_addr = strTemp;
                                        string work = start_addr;

                                        //アドレスの長さを８バイトにする
                                        for (int i = work.Length; i < 8; i++)
                                        {
                                            // Same eight-digit padding as in the block-header
                                            // branch.
                                            if (work.Length % 2 == 0)
                                            {
                                                work = "00" + work;
                                                i++;
                                            }
                                            else
                                            {
                                                string pad_data = "0";
                                                pad_data += work.Substring(0, 1);
                                                work = Cut_Line(ref work, 0, 1);
                                                work = pad_data + work;
                                            }
                                        }

                                        //スタートアドレスに格納して補正
                                        start_addr2 = "";
                                        start_addr2 = work;

                                        var tmp = enc.GetBytes(start_addr2);       //スタートアドレスの変数をバイナリ化
                                        bw.Write(tmp);

                                        bw.Write(END_stroke);           //バイナリに書き込む

                                        tmp = enc.GetBytes(dat_length);
                                        bw.Write(tmp);

                                        bw.Write(CRxNumber);           //バイナリに書き込む

                                        //---------------
                                        for_write_data = false;
                                    }
                                    // Each ':' record that reaches here leaves the state at 1, so
                                    // the next '%' line gets a COMMAND marker and the next ':'
                                    // record takes the data branch.
                                    pre_crnt_flg = 1;

                                    full_Size_crnt++;
                                    // The count is printed only in prompt mode and only for
                                    // records that left for_write_data false, so data records
                                    // advance it without printing.
                                    if (!for_write_data && rec_result)
                                        Console.Write(Convert.ToString(full_Size_crnt) + "\n");

                                    continue;
                                }
                            //いちばん下の行
                            default:
                                {
                                    // ファイルを切る前にこれを実施
                                    var tmp = enc.GetBytes(str);
                                    // This line ends the binary: END and EOF follow, and bw is
                                    // closed, so nothing after it can be written.
                                    bw.Write(tmp);
                                    bw.Write(CR);


                                    //表フォーマット
                                    bw.Write(END);
                                    bw.Write(EOF);
                                    bw.Write(CR);

                                    //ファイルに書き込む
                                    bw.Close();

                                    //書き込んだバイナリファイルを読み込む
                                    BinaryReader br1 = new BinaryReader(File.Open(write_bin, FileMode.Open, FileAccess.Read));
                                    // At most 2,000,000 bytes are read back; bytes beyond that are
                                    // not added to the sum.
                                    byte[] b = br1.ReadBytes(2000000);

                                    br1.Close();

                                    for (int i = 0; i < b.Length; i++)
                                    {
                                        // CheckSum is 16 bits, so the sum wraps: bytes totalling
                                        // 0x12A3C leave 0x2A3C.
                                        CheckSum += b[i];                   //合計値格納
                                    }
                                    //サイクル計算値が16進数では四桁
                                    string str_sum = Convert.ToString(CheckSum, D_CHANGE_HEX_VALUE);

                                    if (str_sum.Length < 4)
                                    {
                                        // Zero-pads to four digits; for example 0x1F gives "001f".
                                        for (int i = str_sum.Length; i < 4; i++)
                                        {
                                            str_sum = "0" + str_sum;        //繰り上げ
                                        }
                                    }
                                    string str_sumx3 = "";
                                    for (int i = 0; i < 4; i++)
                                    {
                                        string str_a = str_sum.Substring(i, 1);
                                        // SmallToBig changes str_a through its ref argument, so
                                        // the digit is already upper-case when appended; "001f"
                                        // becomes "001F".
                                        SmallToBig(ref str_a);
                                        str_sumx3 += str_a;
                                    }
                                    str_sumx3 = str_sumx3.Substring(str_sumx3.Length - 4, 4);       //末尾の四桁を切り取り
                                    //チェックサムの値

                                    b.Initialize();
                                    // The check file ends with "@" and the four digits, for
                                    // example "@2A3C", then CR LF.
                                    b = enc.GetBytes("@" + str_sumx3);
                                    bw1.Write(b);
                                    bw1.Write(CR);

                                    // ret_result becomes true here whatever earlier records left
                                    // in it.
                                    ret_result = true;
                                    //バイナリファイルにサムを書き込んで
                                    br1.Close();
                                    bw1.Close();

                                    continue;
                                }
                        }
                    }

                    //ファイルを切る前にこれを実施
                    if (pre_crnt_flg == 0)
                    {
                        bw.Write(CR);
                    }


                }
                else
                {
                    break;
                }
            }
        }
        // Once the file has been read, every block marked complete is moved to staged.
        ReSet_MemBlockInfo(firm_mode);

        //全てのストリームを閉じる
        fs.Close();
        sr.Close();
        fs3.Close();
        bw1.Close();

        // Returns the last value of ret_result: true after a terminating line or an end record,
        // false if the last record handled was a 02 or 04 record.
        return ret_result;
    }

    //--------------
    //バイナリ書き込みのための変換
    private bool Set_Change_Binary(string data_record, ref uint total_size, int mem_mode)
    {
        string sTemp;
        int iTemp;
        uint addr;
        uint start_position = 0x00000000;

        // The mem_mode argument is replaced by firm_mode, so every call works on g_mem[1] whatever
        // is passed.
        mem_mode = firm_mode;

        //バイナリ用に変換
        Mem_Map g_mem_work = (Mem_Map)g_mem[mem_mode];


        // A record may carry at most 64 data bytes here; a longer one indexes past iData and ends
        // the process through the catch below.
        byte[] iData = new byte[64];
        bool ret_status = true;

        if (for_write_data)
        {
            //値をとって計算
            try
            {
                //取得
                sTemp = data_record.Substring(0, 2);                    //長さ
                iTemp = Convert.ToByte(sTemp, D_CHANGE_HEX_VALUE);
                sTemp = data_record.Substring(2, 4);                    //アドレス
                addr = Convert.ToUInt32(sTemp, D_CHANGE_HEX_VALUE);
                // For example address field 0010 with g_offset 0x08000000 gives addr 0x08000010.
                addr += g_offset;



                if (linear_flg)                                         //リニア下位
                {
                    str_addr = addr;
                }



                //データを取得
                byte i = D_REC_DATA_DATA_POS;         //前半8バイトの部分を飛ばして後半をとる
                // i starts past the eight header digits and moves two digits per byte; a record
                // shorter than its length field claims throws and is caught below.
                for (int j = 0; j < iTemp; j++)     //アドレスを１バイトずつ取る
                {
                    sTemp = data_record.Substring(i, 2);        //データがある部分から取っていく                
                    iData[j] = (byte)Convert.ToUInt32(sTemp, D_CHANGE_HEX_VALUE);    //iDataに格納
                    i += 2;
                }


                //文字取得+ファームのみ
                if (for_write_data && (data_record.Substring(6, 2) != D_HEX_RECORD_ADDR))
                {
                    //未使用の場合は最初に書く
                    if (g_mem_work.GetUseStatus(g_now_memmap_block) == Mem_Map.D_MEMMAP_UNUSE)     //初期ステータス
                    {

                        //メモリ情報登録
                        g_mem_work.SetStartAddress(g_now_memmap_block, addr);
                        // The first record stored into an unused block sets that block's start
                        // address, from which later offsets are measured.
                        g_mem_work.SetUseStatus(g_now_memmap_block, Mem_Map.D_MEMMAP_WR);
                        g_mem_work.MakeMemMapArea(g_now_memmap_block);
                    }

                    //結合サイズ
                    //変数に加算してる
                    uint iRwSize = g_mem_work.GetStorageSize(g_now_memmap_block) + (uint)iTemp;
                    // The stored size is the sum of data bytes given to the block, the same sum
                    // Check_Length made, which the end-record check compares.
                    g_mem_work.SetStorageSize(g_now_memmap_block, iRwSize);

                    //ファイルポインタ
                    start_position = addr - g_mem_work.GetStartAddress(g_now_memmap_block);

                    // start_position is addr minus the block start, for example 0x08000010 -
                    // 0x08000000 = 0x10; all_bin keeps the block's running size for the flush at
                    // the end record.
                    all_bin = iRwSize;

                    //変数に格納
                    g_mem_work.SetMemMapData(iData, (int)(start_position), iTemp, g_now_memmap_block);
                }
                else
                {
                    //トータルサイズは加算
                    total_size += (uint)(iTemp);
                }
            }
            catch
            {
                // Any parse or index error while reading or storing ends the process; Error_Check
                // resets the memory blocks first.
                Error_Check(ERR_BUFF);
                ret_status = false;
            }
        }
        else
        {
            // With for_write_data false only the two length digits are read and added to
            // total_size; nothing is stored.
            sTemp = data_record.Substring(0, 2);        //切る
            iTemp = Convert.ToByte(sTemp, D_CHANGE_HEX_VALUE);          //数値を変換して格納
            total_size += (uint)iTemp;
        }
        return ret_status;
    }
    //--------------
    //データ切り分け先頭
    private string Cut_Line(ref string data, int a, int b)
    {
        // Removes b characters from index a and writes the result back through the ref argument as
        // well as returning it, so callers that ignore the return still see the shorter string; a
        // range past the end throws ArgumentOutOfRangeException.
        data = data.Remove(a, b);       //指定位置から指定桁数を切り捨て 
        return data;
    }

    //--------------
    //ファイル存在チェック
    private string load_File(ref string filename)
    {
        bool chk_result = true; //並びが問題ないか検証

        // A missing file ends the process through Error_Check with ERR_NAME; otherwise the name
        // passed in is returned.
        chk_result = System.IO.File.Exists(filename);       //ファイル存在チェック
        if (chk_result)                                     //実存したとき
        {
            // The reader is only opened and disposed; nothing is read from it.
            using (StreamReader sr = new StreamReader(filename))
            {
                try
                {
                    return filename;

                }
                catch
                {
                    Error_Check(ERR_NAME);
                    sr.Close();
                    return filename;
                }
            }
        }
        else
        {
            Error_Check(ERR_NAME);
            return filename;
        }

    }
    //--------------
    //コロンの後をチェック
    private int Check_Record(ref string data_record, ref uint data_length)
    {
        int ret_result = 0;

        //文字列取得
        string rec_type = data_record.Substring(7, 2);

        //レコードタイプの重複判定出現順にチェック
        switch (rec_type)
        {
            //4 : リニアアドレスレコード
            case D_HEX_RECORD_LINEAR:
                {
                    for_write_data = true;
                    // The returned codes reuse the values 4 and 2 of the error constants, and
                    // Check_Length compares them with other constants of equal value.
                    ret_result = ERR_LENGTH;
                    break;
                }
            case D_HEX_RECORD_ADDR:
                {
                    for_write_data = false;
                    ret_result = ERR_BUFF;
                    break;
                }

            //1 : エンドレコード
            case D_HEX_RECORD_END:
                {
                    for_write_data = false;
                    ret_result = 1;
                    break;
                }

            //5 : 起動リニアアドレスレコード
            case D_HEX_RECORD_ST_LINEAR:
                {
                    for_write_data = false;
                    ret_result = 5;
                    break;
                }

            // Type 00 and any type not listed return 0, which Check_Length counts as data.
            default:
                {
                    ret_result = 0;
                    break;
                }
        }

        return ret_result;
    }

    //--------------
    //エンドレコードの条件式
    private bool Hex_EndRecord_Format(int mem_mode)
    {

        Mem_Map g_mem_work = (Mem_Map)g_mem[mem_mode];


        //状態が一回放り込んだあと
        if (Mem_Map.D_MEMMAP_WR == g_mem_work.GetUseStatus(g_now_memmap_block))
        {
            // Only a block in written state moves to staged; any other state is left as it is, and
            // the result is always true.
            g_mem_work.SetUseStatus(g_now_memmap_block, Mem_Map.D_MEMMAP_STG);
        }

        return true;
    }

    //--------------
    //大文字化メソッド
    private string SmallToBig(ref string a)
    {
        // Only the first character is examined: a to f become A to F, and anything else, such as a
        // digit or ';', is returned unchanged; the result is also written back through the ref
        // argument.
        char[] number = a.ToCharArray();                //文字列を一文字づつに

        // An empty string throws at number[0], and Convert.ToByte throws for a character above
        // 255.
        byte a_0 = Convert.ToByte(number[0]);           //バイト配列に格納

        if (0x61 <= a_0 && a_0 <= 0x66)
        {
            switch (a_0)
            {
                case 0x61: a = "A"; break;
                case 0x62: a = "B"; break;
                case 0x63: a = "C"; break;
                case 0x64: a = "D"; break;
                case 0x65: a = "E"; break;
                case 0x66: a = "F"; break;
            }
        }

        return a;
    }

    //--------------
    //バイナリに書きこむサイズを計るメソッド
    private uint Pic_Sum(ref uint data_number, uint a)
    {
        data_number += a;
        return data_number;
    }

    //-------------
    //uint型を16進数文字列に変換
    private string UIntToStr(uint a)
    {
        // コンバート
        // Lower-case hex without leading zeros, so 416 gives "1a0".
        return Convert.ToString(a, D_CHANGE_HEX_VALUE);

    }

    //--------------
    //マップの初期化
    private void Init_MemMap(ref byte[] mem_map, int mem_size, byte set_val)
    {
        // Fills the first mem_size bytes with set_val; a mem_size above the array length throws
        // IndexOutOfRangeException.
        for (int Cnt = 0; Cnt < mem_size; Cnt++)
        {
            mem_map[Cnt] = set_val;
        }
    }
    private void ReSet_MemBlockInfo(int mem_mode)
    {

        Mem_Map g_mem_work = (Mem_Map)g_mem[mem_mode];

        // Walks all g_mem_block_num blocks of the map in g_mem[1] and moves each complete one to
        // staged.
        for (int cnt = 0; cnt < g_mem_block_num; cnt++)
        {
            if (Mem_Map.D_MEMMAP_USE_COMP == g_mem_work.GetUseStatus(cnt))
            {
                g_mem_work.SetUseStatus(cnt, Mem_Map.D_MEMMAP_STG);
            }
        }
    }

    private void ReInit_MemBlockInfo(int mem_mode)
    {
        Mem_Map g_mem_work = (Mem_Map)g_mem[mem_mode];

        // Resets every block of the map in g_mem[1]; Error_Check is its only caller.
        g_mem_work.InitAllMemBlock();
    }
    //--------------
    //エラー発行関数
    private void Error_Check(int err)
    {
        string strMessage = "";
        switch (err)
        {
            case 1: strMessage = "BinaryData Output Error."; break;
            case ERR_BUFF: strMessage = "Address is Wrong or Break Buffer."; break;
            case ERR_NAME: strMessage = "FileName is Wrong."; break;
            case ERR_LENGTH: strMessage = "Data length is Wrong."; break;
            default: strMessage = "Error"; break;
        }
        Console.Write(strMessage);
        // Console.Read blocks until input arrives, so the message stays on screen before the
        // process ends.
        Console.Read();

        // When load_File reports a missing file, g_mem still holds the boxed uint values set at
        // the start of ConvertHexToBinary, so the Mem_Map cast in ReInit_MemBlockInfo would throw.
        if (err != ERR_NAME)
        {
            ReInit_MemBlockInfo(firm_mode);
        }

        // The process exits with code 0 for every error code.
        Environment.Exit(0);    //エラー時は即時終了
    }
}
