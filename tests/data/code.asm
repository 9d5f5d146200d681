other   lda #1
        rts
CHROUT  = $ffd2 ;&&ForcedStop
counter = $fb

start   jsr other
        ldx #0
loop    lda table,x
        jsr CHROUT
bump    inx ;&&NotCodeEntry
ASSERT_ge ;x >= $01;X counts up from 1
        cpx #3
        bne loop
ASSERT_x ;x == $03;X must be 3
        lda counter
        beq skip
        inc counter
skip    jsr printit
BREAK_done
        rts

printit .proc
        ldy #3
_next   dey
        bne _next
ASSERT_le ;y <= $00;Y counted down to 0
        rts
        .pend

table   .byte 1, 2, 3
