/*
 * Stand-in for the board maker's IxreLia.dll, which reads and writes single bytes of the board's
 * battery-backed RAM through its YccDrvv3.dll driver. gcc builds it into a shared object named
 * IxreLia.dll beside the test assembly. The 256-byte bank is kept in the file named by
 * FENVORIX_BRAM; 0 is success.
 */
#include <stdio.h>
#include <stdlib.h>

#define BANK_SIZE 256

static FILE *open_bank(void)
{
    static const unsigned char empty_bank[BANK_SIZE];
    const char *path = getenv("FENVORIX_BRAM");
    FILE *bank;

    if (path == NULL)
        return NULL;
    bank = fopen(path, "r+b");
    if (bank == NULL && (bank = fopen(path, "w+b")) != NULL)
        fwrite(empty_bank, 1, BANK_SIZE, bank);
    return bank;
}

unsigned int BRAMInit(void)
{
    FILE *bank = open_bank();

    if (bank == NULL)
        return 1;
    return fclose(bank) == 0 ? 0 : 1;
}

unsigned char BRAMReadByte(unsigned char offset)
{
    FILE *bank = open_bank();
    int value = EOF;

    if (bank != NULL)
    {
        if (fseek(bank, offset, SEEK_SET) == 0)
            value = fgetc(bank);
        fclose(bank);
    }
    return value == EOF ? 0 : (unsigned char)value;
}

unsigned int BRAMWriteByte(unsigned char offset, unsigned char value)
{
    FILE *bank = open_bank();
    int written;

    if (bank == NULL)
        return 1;
    written = fseek(bank, offset, SEEK_SET) == 0 && fputc(value, bank) != EOF;
    return fclose(bank) == 0 && written ? 0 : 1;
}
