/*
 * Named byte constants for the Modbus function codes that read and write coils, discrete inputs
 * and registers.
 */
namespace JalveMex.Modbus
{
    public class FunctionCodeDefines
    {
        public const byte ReadCoils = 0x01;
        public const byte ReadInputs = 0x02;
        public const byte ReadHoldingRegisters = 0x03;
        public const byte ReadInputRegisters = 0x04;
        public const byte WriteSingleCoil = 0x05;
        public const byte WriteSingleRegister = 0x06;
        public const byte WriteMultipleCoils = 0x0F;
        public const byte WriteMultipleRegisters = 0x10;
    }
}
