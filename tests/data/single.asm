; Sample for VICEPDBMakeFunc: code in the main file, which 64tass lists without line numbers,
; after a table that has an assert and no code label below it
*       = $1000
ASSERT_table ;x == $00;X starts at 0
table   .byte 0
start   ldx table
loop    inx
        bne loop
        rts
