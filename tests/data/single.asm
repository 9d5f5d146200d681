; Sample for VICEPDBMakeFunc: code in the main file, which 64tass lists without line numbers
*       = $1000
start   ldx #0
loop    inx
        bne loop
        rts
