; Example for the README: writes HELLO on the serial LCD, blinks the LED on P1.7 (fast while
; the switch on P1.0 is on), and counts presses of the key on P1.1 on the hex digit (P2).
	.org 0
start:	mov sp,#0x30
	setb f0
	mov a,#0xE0		; LCD command: clear the screen
	acall lcdsend
	clr f0
	mov dptr,#msg
text:	clr a
	movc a,@a+dptr
	jz count
	acall lcdsend
	inc dptr
	sjmp text
count:	mov r5,#0
loop:	jb p1.1,nokey		; key held: P1.1 low
	inc r5
wait:	jnb p1.1,wait
nokey:	mov a,r5
	anl a,#0x0F		; P2.4 low: the digit's common is on
	mov p2,a
	cpl p1.7
	mov r6,#50
	jnb p1.0,delay
	mov r6,#10
delay:	mov r7,#200
d2:	djnz r7,d2
	djnz r6,delay
	sjmp loop

; Sends A to the serial LCD as a character (F0 clear) or a command (F0 set): 7 bits that the
; LCD drops, the 8 bits of A and the command bit, LSB first, each clocked on a falling CLK
; (P1.4) with the bit on DAT (P1.5); a falling LOAD (P1.6) runs the word.
lcdsend: mov r7,#7
ls1:	clr p1.5
	clr p1.4
	setb p1.4
	djnz r7,ls1
	mov r7,#8
ls2:	rrc a
	mov p1.5,c
	clr p1.4
	setb p1.4
	djnz r7,ls2
	mov c,f0
	mov p1.5,c
	clr p1.4
	setb p1.4
	clr p1.6
	setb p1.6
	ret

msg:	.db "HELLO", 0
