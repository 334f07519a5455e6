using System;
namespace ConsoleApplication1
{
    /// <summary>
    /// Holds a fixed number of firmware memory blocks. Each block carries its start address, use
    /// state and stored size, plus a 0x2000000-byte (33,554,432-byte) buffer that is allocated only
    /// on request.
    /// </summary>
    class Mem_Map
    {
        const UInt32 D_1K_BYTE_SIZE = 1024;

        public const int D_MEMMAP_UNUSE = 0;      // 未使用
        public const int D_MEMMAP_WR = 1;       // 読込書込み
        public const int D_MEMMAP_STG = 2;       // ファイル格納済
        public const int D_MEMMAP_USE_COMP = 3;  // 使用確認済

        const int D_FIRM_MAP_SIZE = 0x2000000;

        private struct S_MemoryMap
        {
            public UInt32 start_addr;       // 先頭アドレス格納位置
            public int use_state;         // 使用状態
            public UInt32 stg_size;         // 格納領域のサイズ
            public UInt32 stg_size_1k;      // 格納領域の1Kバイト単位のサイズ
            public byte[] mem;              // ファームウェア格納領域
        }

        private S_MemoryMap[] g_mem_block;
        private int g_mem_block_num;     // メモリブロックの個数

        /// <summary>
        /// A request for zero blocks becomes one block, so the block array is never empty. A
        /// negative count still fails when the array is created.
        /// </summary>
        public Mem_Map(int make_block)
        {
            if (make_block == 0)
            {
                make_block = 1;
            }

            g_mem_block_num = make_block;

            g_mem_block = new S_MemoryMap[make_block];

            // Buffers stay null here, so MakeMemMapArea must be called before a block's data can
            // be read or written.
            for (int i = 0; i < make_block; i++)
            {
                g_mem_block[i].stg_size = 0;
                g_mem_block[i].stg_size_1k = 0;
                g_mem_block[i].use_state = D_MEMMAP_UNUSE;
            }

        }
        /*******************************************************************************
        * @brief    InitAllMemBlock<br>
        * @detail   初期化(全ブロック)<br>
        *
        * @return   なし<br>
        * @retval   なし<br>
        *
        ********************************************************************************/
        public void InitAllMemBlock()
        {
            // This resets every block's metadata but keeps its allocated buffer, refilling it with
            // 0xFF. Blocks that were never allocated keep a null buffer.
            for (int blk = 0; blk < g_mem_block_num; blk++)
            {
                g_mem_block[blk].start_addr = 0;  // 先頭アドレス格納位置
                g_mem_block[blk].stg_size = 0;    // 格納領域のサイズ
                g_mem_block[blk].stg_size_1k = 0; // 格納領域の1Kバイト単位のサイズ
                g_mem_block[blk].use_state = D_MEMMAP_UNUSE;   // 使用状態

                if (g_mem_block[blk].mem != null)
                {
                    // The full map size is refilled, so this relies on each buffer having been
                    // created by MakeMemMapArea at D_FIRM_MAP_SIZE.
                    InitMemMap(blk, D_FIRM_MAP_SIZE, 0xff);
                }

            }
        }
        /*******************************************************************************
        * @brief    InitMemMap<br>
        * @detail   初期化(1ブロック)<br>
        *
        * @param    block_num       in  ブロック番号<br>
        * @param    mem_size        in  サイズ<br>
        * @param    set_val         in  設定値<br>
        * @return   なし<br>
        * @retval   なし<br>
        *
        ********************************************************************************/
        private void InitMemMap(int block_num, int mem_size, byte set_val)
        {
            // 全て設定値にして格納
            for (int ipos = 0; ipos < mem_size; ipos++)
            {
                // The block's buffer must be allocated and at least mem_size bytes long, otherwise
                // this throws.
                g_mem_block[block_num].mem[ipos] = set_val;
            }
        }
        /*******************************************************************************
        * @brief    GetAllMemMapSize<br>
        * @detail   格納済みブロックのサイズ合計<br>
        *
        * @param    なし<br>
        * @return   格納済みブロックのサイズ合計<br>
        * @retval   なし<br>
        *
        ********************************************************************************/
        private UInt32 GetAllMemMapSize()
        {
            UInt32 size = 0;
            for (int i = 0; i < g_mem_block_num; i++)
            {
                // Only blocks marked as stored to file count toward the total. Blocks in any other
                // state add nothing.
                if (g_mem_block[i].use_state == D_MEMMAP_STG)
                {
                    size += g_mem_block[i].stg_size;
                }
            }
            return size;
        }
        /*******************************************************************************
        * @brief    GetMemMapData<br>
        * @detail   メモリデータの取得<br>
        *
        * @param    data_buff       in　 ﾊﾞｯﾌｧ<br>
        * @param    data_pos        in  取得位置<br>
        * @param    get_size        in  サイズ<br>
        * @param    block_num       in  ブロック番号<br>
        * @return   なし<br>
        * @retval   なし<br>
        *
        ********************************************************************************/
        public void GetMemMapData(ref byte[] data_buff, int data_pos, int get_size, int block_num)
        {
            // Bytes land at the start of data_buff, which must already hold get_size bytes. Ranges
            // outside either array make Array.Copy throw.
            Array.Copy(g_mem_block[block_num].mem, data_pos, data_buff, 0, get_size);
        }
        /*******************************************************************************
        * @brief    ﾒﾓﾘデータのセット
        * @detail   ﾒﾓﾘデータのセット<br>
        *
        * @param    data_buff       in  引数<br>
        * @param    mem_pos         in  引数<br>
        * @param    set_size        in  引数<br>
        * @param    block_num       in  ブロック番号<br>
        * @return   なし<br>
        * @retval   なし<br>
        *
        ********************************************************************************/
        public void SetMemMapData(byte[] data_buff, int mem_pos, int set_size, int block_num)
        {
            // Bytes are always taken from the start of data_buff and written at mem_pos in the
            // block. Both ranges must fit their arrays.
            Array.Copy(data_buff, 0, g_mem_block[block_num].mem, mem_pos, set_size);
        }
        /*******************************************************************************
        * @brief    MakeMemMapArea<br>
        * @detail   メモリ領域の作成<br>
        *
        * @param    block_num       in  ブロック番号<br>
        * @return   なし<br>
        * @retval   なし<br>
        *
        * @note     なし<br>
        ********************************************************************************/
        public void MakeMemMapArea(int block_num)
        {
            // Each call allocates a new buffer, replacing any earlier one for this block, and
            // fills it with 0xFF.
            g_mem_block[block_num].mem = new byte[D_FIRM_MAP_SIZE];
            InitMemMap(block_num, D_FIRM_MAP_SIZE, 0xff);
        }
        /*******************************************************************************
        * @brief    先頭アドレスの取得
        * @detail   先頭アドレスの取得
        *
        * @param    mem_num       in　 ブロック番号<br>
        * @return   先頭アドレス<br>
        * @retval   なし<br>
        *
        * @note     なし<br>
        ********************************************************************************/
        public uint GetStartAddress(int mem_num)
        {
            return g_mem_block[mem_num].start_addr;
        }
        /*******************************************************************************
        * @brief    先頭アドレスの設定
        * @detail   先頭アドレスの設定
        *
        * @param    mem_num       in　 ブロック番号<br>
        * @param    addr          in  先頭アドレス
        * @return   なし<br>
        * @retval   なし<br>
        *
        * @note     なし<br>
        ********************************************************************************/
        public void SetStartAddress(int mem_num, UInt32 addr)
        {
            g_mem_block[mem_num].start_addr = addr;
        }
        /*******************************************************************************
        * @brief    使用状態の取得・設定する<br>
        * @detail   使用状態の取得・設定する<br>
        *
        * @param    mem_num         in  ブロック番号<br>
        * @return   使用状態<br>
        * @retval   なし<br>
        *
        ********************************************************************************/
        public int GetUseStatus(int mem_num)
        {
            return g_mem_block[mem_num].use_state;
        }
        public void SetUseStatus(int mem_num, int status)
        {
            g_mem_block[mem_num].use_state = status;
        }
        /*******************************************************************************
        * @brief    格納領域のサイズの取得・設定<br>
        * @detail   格納領域のサイズの取得・設定<br>
        *
        * @param    mem_num         in ブロック番号<br>
        * @param    size            in 設定値<br>
        * @return   格納領域のサイズ<br>
        * @retval   なし<br>
        *
        ********************************************************************************/
        public UInt32 GetStorageSize(int mem_num)
        {
            return g_mem_block[mem_num].stg_size;
        }
        public void SetStorageSize(int mem_num, UInt32 size)
        {
            g_mem_block[mem_num].stg_size = size;
        }
        private UInt32 Get1kSize(int mem_num)
        {
            return g_mem_block[mem_num].stg_size_1k;
        }
        /*******************************************************************************
        * @brief    1Kﾊﾞｲﾄ単位の格納サイズの計算<br>
        * @detail   1Kﾊﾞｲﾄ単位の格納サイズの計算<br>
        *
        * @param    mem_num         in ブロック番号<br>
        * @return   1Kﾊﾞｲﾄ単位の格納サイズ<br>
        * @retval   なし<br>
        *
        ********************************************************************************/
        private UInt32 Cal1kSize(int mem_num)
        {
            UInt32 size = g_mem_block[mem_num].stg_size;
            UInt16 stg_size_1k = 0;
            UInt16 remainder = 0;

            // A zero size leaves the stored 1K count unchanged and returns 0.
            if (size != 0)
            {
                // This rounds up to whole kilobytes. For example, 2500 bytes gives 2 full units
                // and a remainder of 452, so the result is 3.
                stg_size_1k = (UInt16)(size / D_1K_BYTE_SIZE);

                remainder = (UInt16)(size % D_1K_BYTE_SIZE);

                if (remainder != 0)
                {
                    stg_size_1k++;
                }

                g_mem_block[mem_num].stg_size_1k = stg_size_1k;
            }

            return stg_size_1k;
        }
    }
}
