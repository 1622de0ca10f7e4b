using Aid.Geometry;

namespace Aid.AgriBusGTools
{
	/// <summary>
	/// Values are explicit and grouped in numeric ranges. The highest, Broadcast at 0xff, still
	/// fits in one byte.
	/// </summary>
	public enum AddressEnum
	{
		APP				= 0,
		AgriBusDevice	= 1,
		MCU1			= 2,
		MCU2			= 3,
		CAN1			= 10,
		CAN2			= 11,
		GNSS1			= 20,
		GNSS2			= 21,
		Bluetooth		= 22,
		LoRaZigbee		= 23,
		UART			= 24,
		Cellular		= 30,
		WiFi			= 31,
		IMU				= 40,
		DigitalInput	= 50,
		DigitalOutput	= 51,
		AnalogInput		= 60,
		AnalogOutput	= 61,
		ISOBUS			= 100,
		SpeedPulse		= 110,
		Update			= 120,
		Ntrip			= 130,
		AutoSteer		= 140,
		YANMAR			= 200,
		MITSUBISHI		= 201,
		AgriBus_Web		= 250,
		NULLAddress		= 0xfe,
		Broadcast		= 0xff
	}

	public enum MsgFuncEnum
	{
		Request			= 0,
		Response		= 1,
		Command			= 2,
		AckNack			= 3,
		Nack			= 4
	}

	/// <summary>
	/// SerialData is the only type the UBX message classes accept. Every value is below 65536, so
	/// each one fits in 16 bits.
	/// </summary>
	public enum MsgTypeEnum
	{
		ComSetting					= 0,
		SerialData					= 101,
		NxpUpdate					= 3000,
		NxpUpdateStatus				= 3001,
		NxpUpdateData				= 3002,
		EspUpdateStartFinish		= 3100,
		EspUpdateBinaryTransfer		= 3101,

		NtripState					= 4000,
		NtripConfigs				= 4001,

		WiFiState					= 6000,
		WiFiConfigs					= 6001,
		WiFiSearch					= 6002,

		DeviceFwVersion				= 61000,
		DeviceAppMode				= 61001,
		DeviceRtkMode				= 61002,
		DeviceSurveyIn				= 61003,
		DeviceSerialNumber			= 61100,
		DeviceImei					= 61101,
		DeviceImsi					= 61102
	}
}
