/*
 * Shares the player's score and selected legs, body and head as a 5-byte packed struct through
 * BluetoothLE.NearbyRadio. It also shows the score received from a nearby device in a
 * FontRenderer. UpdateShareData builds the packet, and ShareData marshals it into a lazily
 * allocated unmanaged buffer before advertising it. Each Update polls GetNewData, which reads into
 * the same buffer. The score's sign carries state: it is negative while the sender's player has
 * not died.
 */
using UnityEngine;
using System.Runtime.InteropServices;

using System;

public class RealtimeScoreSharing : MonoBehaviour
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DataPacket
    {
        public short score;
        public byte legs;
        public byte body;
        public byte head;
    }

    static IntPtr __unmanagedAddr = IntPtr.Zero;
    /// <summary>
    /// Allocated on first use and then reused for both sending and receiving.
    /// </summary>
    static IntPtr unmanagedAddr
    {
        get
        {
            if(__unmanagedAddr == IntPtr.Zero)
            {
                __unmanagedAddr = Marshal.AllocHGlobal(expectedPacketSize);
            }

            return __unmanagedAddr;
        }
    }
    static int expectedPacketSize
    {
        get
        {
            return Marshal.SizeOf(typeof(DataPacket));
        }
    }

    public static void UpdateShareData()
    {
        var game = Game.Instance;

        DataPacket dataPacket = new DataPacket();
        // Cast to short, so scores outside -32768..32767 wrap.
        dataPacket.score = (short)Score.Instance.score;
        if (!game.HasPlayerDied)
        {
            // Negated while the player is still alive; the receiving Update chooses the
            // NearbyScoreIsOn text for negative values and displays the magnitude.
            dataPacket.score = (short)-dataPacket.score;
        }

        dataPacket.legs = (byte)Inventory.Instance.SelectedLegs;
        dataPacket.body = (byte)Inventory.Instance.SelectedBody;
        dataPacket.head = (byte)Inventory.Instance.SelectedHead;

        ShareData(dataPacket);
    }
    
    public static void ShareData(DataPacket dataPacket)
    {
        Marshal.StructureToPtr(dataPacket, unmanagedAddr, true);        
        BLE_AdvertiseData(unmanagedAddr, expectedPacketSize);
    }

    public static DataPacket? GetNewData()
    {
        int gotData = BLE_GetNewBluetoothData(unmanagedAddr, expectedPacketSize);

        // Only a reply at least one full packet long is decoded; shorter or empty data yields
        // null.
        if (gotData >= expectedPacketSize)
        {
            DataPacket dataPacket = (DataPacket)Marshal.PtrToStructure(unmanagedAddr, typeof(DataPacket));
            return dataPacket;
        }

        
        return null;
    }

    DataPacket? currentValue = null;
    public FontRenderer output;
    float timeSinceGotNewData = -1;

    static void BLE_AdvertiseData(IntPtr data, int numBytes) { BluetoothLE.NearbyRadio.AdvertiseData(data, numBytes); }
    static int BLE_GetNewBluetoothData(IntPtr buffer, int maxBytes) { return BluetoothLE.NearbyRadio.GetNewData(buffer, maxBytes); }

    void Start()
    {
    }

    void Update()
    {
        var t = GetNewData();
        if (t != null)
        {
            var dataPacket = t.Value;
            int score = dataPacket.score;
			output.translationKey = Strings.NearbyScoreGot;

			if (score < 0)
            {
				output.translationKey = Strings.NearbyScoreIsOn;
				score = -score;
            }

			output.numberToInsert = score;
            timeSinceGotNewData = 0;
        }

        // Once data has arrived, the timer runs and clears the text after 5 unscaled seconds
        // without a new packet; each packet resets it to 0.
        if(timeSinceGotNewData >= 0)
        {
            timeSinceGotNewData += Game.unscaledDeltaTime;

            if (timeSinceGotNewData > 5)
            {                
                output.SetActualText(string.Empty);
            }
        }
    }
}
