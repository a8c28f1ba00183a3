; Game Gear test ROM: turns the display on with every tile blank, makes background colour 0
; green, and waits. Rebuild: pasmo GreenScreen.asm GreenScreen.gg
        org 0

        di
        ld sp, 0xDFF0

        ; VRAM from 0x0000 (control bytes 0x00, 0x40), all 16KB cleared so every tile shows colour 0.
        xor a
        out (0xBF), a
        ld a, 0x40
        out (0xBF), a
        ld bc, 0x4000
clear:  xor a
        out (0xBE), a
        dec bc
        ld a, b
        or c
        jr nz, clear

        ; Registers as value then 0x80 + number, through the control port.
        ld hl, registers
        ld b, registersEnd - registers
        ld c, 0xBF
        otir

        ; Colour RAM from 0 (control bytes 0x00, 0xC0); two bytes a colour, GGGGRRRR then ----BBBB.
        xor a
        out (0xBF), a
        ld a, 0xC0
        out (0xBF), a
        ld a, 0xF0
        out (0xBE), a
        xor a
        out (0xBE), a

wait:   jr wait

registers:
        db 0x04, 0x80           ; mode 4
        db 0x40, 0x81           ; display on, no interrupts
        db 0xFF, 0x82           ; name table at 0x3800
        db 0xFF, 0x85           ; sprite table at 0x3F00
        db 0xFB, 0x86           ; sprite tiles at 0x0000
        db 0x00, 0x87           ; border colour
        db 0x00, 0x88           ; no horizontal scroll
        db 0x00, 0x89           ; no vertical scroll
        db 0xFF, 0x8A           ; no line interrupts
registersEnd:

        ds 0x4000 - $, 0xFF
