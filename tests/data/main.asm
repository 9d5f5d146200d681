; Sample for VICEPDBMakeFunc: a BASIC line that starts the code in code.asm
*       = $0801
        .word (+), 10
        .null $9e, format("%d", start)
+       .word 0
        .include "code.asm"
