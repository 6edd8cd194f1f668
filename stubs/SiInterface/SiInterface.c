/* Stand-in for the insurer's SiInterface.dll: the medical-insurance card reader
 * (a device) and the insurer's item list and settlement service (a remote service).
 * Written from the callers in src/Medicare.cs; it talks to no device and no network.
 *
 * Build:  gcc -shared -fPIC -o libSiInterface.so SiInterface.c
 * Put libSiInterface.so next to POS.exe (mono maps DllImport "SiInterface.dll" to it).
 *
 * Settings file SiCard.ini in the current working directory, plain key=value lines;
 * blank lines and lines starting with # or ; are ignored:
 *   CardNO=...        card number in the reader. No file or no CardNO: no card.
 *   Name=...  Sex=...  EmployeeID=...
 *   Balance=123.45    card account balance; Settle rewrites this line.
 *   OrgCode=... OrgName=... BankName=... BankAccNO=...   for MonthCostStat (else empty)
 *   Item=<medCode>|<applyFlag>|<recipeMedFlag>|<hiChargeType>|<memoricCode>|<mes>
 *                     one line per item the insurer knows. applyFlag 1 or 2 means
 *                     insured (paid from the card); anything else, and any item not
 *                     listed, is paid by the patient (ownPay, in cash).
 * Settled trades are appended to SiTrades.txt in the same directory, one a line:
 *   <tradeNO>|<yyyymm>|<billNO>|<settleKind>|<amount>|<icCardPay>|<cashPay>|<ownPay>|<opeName>
 *
 * Strings passed in: read up to the first NUL or control byte (< 0x20), at most
 * IN_MAX-1 bytes (the C# side may pass buffers without a terminating NUL).
 * Output buffers: sizes are those the C# wrappers allocate (see the OUT_* constants);
 * a longer value is cut. All functions return 0 on success, non-zero on failure.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define IN_MAX 64
#define OUT_CARD 64     /* ReadCard buffers */
#define OUT_FLAG 50     /* GetApplyFlag buffers */
#define OUT_MES 200     /* FetchMedicineMes buffer */
#define OUT_STAT 100    /* MonthCostStat buffers */
#define INI "SiCard.ini"
#define TRADES "SiTrades.txt"
#define MAX_ITEMS 1000

typedef struct { char med[IN_MAX], apply[IN_MAX], recipe[IN_MAX], charge[IN_MAX], memoric[IN_MAX], mes[OUT_MES]; } Known;
typedef struct { char trade[IN_MAX]; int insured; double amount; } Item;

static Item items[MAX_ITEMS];
static int nitems;

static void in(char *dst, const char *src)
{
	int i = 0;
	if (src)
		while (i < IN_MAX - 1 && (unsigned char)src[i] >= 0x20) { dst[i] = src[i]; i++; }
	dst[i] = 0;
}

static void out(char *dst, int size, const char *src)
{
	if (dst) snprintf(dst, size, "%s", src ? src : "");
}

static void trim(char *s)
{
	size_t n = strlen(s);
	while (n > 0 && (s[n - 1] == '\n' || s[n - 1] == '\r' || s[n - 1] == ' ' || s[n - 1] == '\t')) s[--n] = 0;
}

static double cents(double x) { return (double)(long long)(x * 100 + (x >= 0 ? 0.5 : -0.5)) / 100; }

/* Value of key in SiCard.ini into val (size bytes). Returns 1 if found, 0 if not, -1 if no file. */
static int ini_get(const char *key, char *val, int size)
{
	char line[512];
	size_t k = strlen(key);
	int found = 0;
	FILE *f = fopen(INI, "r");
	val[0] = 0;
	if (!f) return -1;
	while (fgets(line, sizeof line, f)) {
		trim(line);
		if (strncmp(line, key, k) == 0 && line[k] == '=') { out(val, size, line + k + 1); found = 1; break; }
	}
	fclose(f);
	return found;
}

/* Field n (0-based) of a '|' separated string into dst. */
static void field(const char *s, int n, char *dst, int size)
{
	const char *e;
	while (n-- > 0 && s) { s = strchr(s, '|'); if (s) s++; }
	if (!s) { dst[0] = 0; return; }
	e = strchr(s, '|');
	if (!e) e = s + strlen(s);
	if (e - s >= size) e = s + size - 1;
	memcpy(dst, s, e - s);
	dst[e - s] = 0;
}

/* Next Item= line of the open file into k; returns 1 or 0 at the end. */
static int next_known(FILE *f, Known *k)
{
	char line[512];
	while (fgets(line, sizeof line, f)) {
		trim(line);
		if (strncmp(line, "Item=", 5) != 0) continue;
		field(line + 5, 0, k->med, sizeof k->med);
		field(line + 5, 1, k->apply, sizeof k->apply);
		field(line + 5, 2, k->recipe, sizeof k->recipe);
		field(line + 5, 3, k->charge, sizeof k->charge);
		field(line + 5, 4, k->memoric, sizeof k->memoric);
		field(line + 5, 5, k->mes, sizeof k->mes);
		return 1;
	}
	return 0;
}

static int find_known(const char *med, Known *k)
{
	int found = 0;
	FILE *f = fopen(INI, "r");
	if (!f) return 0;
	while (!found && next_known(f, k)) found = strcmp(k->med, med) == 0;
	fclose(f);
	return found;
}

static int has_card(void)
{
	char v[IN_MAX];
	return ini_get("CardNO", v, sizeof v) == 1 && v[0] != 0;
}

static double balance(void)
{
	char v[IN_MAX];
	ini_get("Balance", v, sizeof v);
	return atof(v);
}

int Init(void) { nitems = 0; return 0; }
int Exit(void) { nitems = 0; return 0; }

int SiRegister(char *tradeNO, char *opeName, char *employeeID, char *icCardNO, char *name, char *sex, double *accRemain)
{
	char v[OUT_CARD];
	(void)tradeNO; (void)opeName;
	if (!has_card()) return 1;
	ini_get("EmployeeID", v, sizeof v); out(employeeID, OUT_CARD, v);
	ini_get("CardNO", v, sizeof v); out(icCardNO, OUT_CARD, v);
	ini_get("Name", v, sizeof v); out(name, OUT_CARD, v);
	ini_get("Sex", v, sizeof v); out(sex, OUT_CARD, v);
	if (accRemain) *accRemain = balance();
	return 0;
}

/* compareFlag is not used. Unknown medCode: returns 1 with empty outputs. */
int GetApplyFlag(char *medCode, int compareFlag, char *applyFlag, char *recipeMedFlag)
{
	char med[IN_MAX];
	Known k;
	(void)compareFlag;
	in(med, medCode);
	out(applyFlag, OUT_FLAG, "");
	out(recipeMedFlag, OUT_FLAG, "");
	if (!med[0] || !find_known(med, &k)) return 1;
	out(applyFlag, OUT_FLAG, k.apply);
	out(recipeMedFlag, OUT_FLAG, k.recipe);
	return 0;
}

/* The mes of the first item whose hiChargeType and memoricCode match; an empty input matches any. */
int FetchMedicineMes(char *hiChargeType, char *memoricCode, char *medMesSet)
{
	char charge[IN_MAX], memoric[IN_MAX];
	Known k;
	int found = 0;
	FILE *f;
	in(charge, hiChargeType);
	in(memoric, memoricCode);
	out(medMesSet, OUT_MES, "");
	f = fopen(INI, "r");
	if (!f) return 1;
	while (!found && next_known(f, &k))
		found = (!charge[0] || strcmp(charge, k.charge) == 0) && (!memoric[0] || strcmp(memoric, k.memoric) == 0);
	fclose(f);
	if (!found) return 1;
	out(medMesSet, OUT_MES, k.mes);
	return 0;
}

/* Remembers the item under its trade number; whether it is insured comes from the item list. */
int InsertMedicineItem(char *tradeNO, char *hiChargeType, char *itemID, char *itemName, char *applyFlag,
	double unitPrice, double quantity, char *unit, double amount, char *form, char *opeName, char *recipeNO)
{
	char med[IN_MAX];
	Known k;
	Item *it;
	(void)hiChargeType; (void)itemName; (void)applyFlag; (void)unitPrice; (void)quantity;
	(void)unit; (void)form; (void)opeName; (void)recipeNO;
	if (nitems >= MAX_ITEMS) return 2;
	it = &items[nitems];
	in(it->trade, tradeNO);
	if (!it->trade[0]) return 1;
	in(med, itemID);
	it->insured = find_known(med, &k) && (strcmp(k.apply, "1") == 0 || strcmp(k.apply, "2") == 0);
	it->amount = amount;
	nitems++;
	return 0;
}

/* Sums the items of a trade and splits them. Returns 1 without a card, 2 if the trade has no items. */
static int compute(const char *tradeNO, double *ownPay, double *amount, double *icCardPay, double *cashPay)
{
	char trade[IN_MAX];
	double ins = 0, own = 0, bal, card;
	int i, n = 0;
	in(trade, tradeNO);
	if (!has_card()) return 1;
	for (i = 0; i < nitems; i++)
		if (strcmp(items[i].trade, trade) == 0) {
			if (items[i].insured) ins += items[i].amount; else own += items[i].amount;
			n++;
		}
	if (n == 0) return 2;
	bal = balance();
	card = ins;                       /* a refund (negative) goes back to the card in full */
	if (card > 0 && card > bal) card = bal > 0 ? bal : 0;
	if (ownPay) *ownPay = cents(own);
	if (amount) *amount = cents(ins + own);
	if (icCardPay) *icCardPay = cents(card);
	if (cashPay) *cashPay = cents(ins + own - card);
	return 0;
}

int PreSettle(char *tradeNO, int settleKind, char *badBillNO, double *ownPay, double *amount, double *icCardPay, double *cashPay)
{
	(void)settleKind; (void)badBillNO;
	return compute(tradeNO, ownPay, amount, icCardPay, cashPay);
}

/* Rewrites SiCard.ini with a new Balance line (added at the end if there was none). */
static int write_balance(double b)
{
	char line[512];
	int done = 0;
	FILE *f = fopen(INI, "r"), *t;
	if (!f) return 1;
	t = fopen(INI ".tmp", "w");
	if (!t) { fclose(f); return 1; }
	while (fgets(line, sizeof line, f)) {
		if (strncmp(line, "Balance=", 8) == 0) { fprintf(t, "Balance=%.2f\n", b); done = 1; }
		else fputs(line, t);
	}
	if (!done) fprintf(t, "Balance=%.2f\n", b);
	fclose(f);
	if (fclose(t) != 0) return 1;
	return rename(INI ".tmp", INI) != 0;
}

int Settle(char *tradeNO, int settleKind, char *billNO, char *badBillNO, char *opeName,
	double *ownPay, double *amount, double *icCardPay, double *cashPay)
{
	char trade[IN_MAX], bill[IN_MAX], ope[IN_MAX];
	double own, amt, card, cash;
	int i, j, r;
	time_t now = time(NULL);
	struct tm *tm = localtime(&now);
	FILE *f;
	(void)badBillNO;
	r = compute(tradeNO, &own, &amt, &card, &cash);
	if (r) return r;
	in(trade, tradeNO); in(bill, billNO); in(ope, opeName);
	if (write_balance(cents(balance() - card))) return 3;
	f = fopen(TRADES, "a");
	if (!f) return 4;
	fprintf(f, "%s|%04d%02d|%s|%d|%.2f|%.2f|%.2f|%.2f|%s\n", trade, tm->tm_year + 1900, tm->tm_mon + 1,
		bill, settleKind, amt, card, cash, own, ope);
	fclose(f);
	for (i = j = 0; i < nitems; i++)      /* the trade is done: forget its items */
		if (strcmp(items[i].trade, trade) != 0) items[j++] = items[i];
	nitems = j;
	if (ownPay) *ownPay = own;
	if (amount) *amount = amt;
	if (icCardPay) *icCardPay = card;
	if (cashPay) *cashPay = cash;
	return 0;
}

/* Sums SiTrades.txt for yearMonth (digits only are compared, so 202405, 2024-05 and 2024/05 match).
 * An empty yearMonth means this month. opeType is not used; staterName is opeName, statDate is today (YYYY-MM-DD). */
int MonthCostStat(int opeType, char *yearMonth, char *opeName, char *orgCode, char *orgName, char *bankName,
	char *bankAccNO, int *tradeTimes, double *amount, double *icCardPay, double *cashPay, char *staterName, char *statDate)
{
	char raw[IN_MAX], ym[IN_MAX], ope[IN_MAX], v[OUT_STAT], line[512], cell[IN_MAX];
	int i, j, times = 0;
	double amt = 0, card = 0, cash = 0;
	time_t now = time(NULL);
	struct tm *tm = localtime(&now);
	FILE *f;
	(void)opeType;
	in(raw, yearMonth);
	for (i = j = 0; raw[i]; i++) if (raw[i] >= '0' && raw[i] <= '9') ym[j++] = raw[i];
	ym[j] = 0;
	if (!ym[0]) snprintf(ym, sizeof ym, "%04d%02d", tm->tm_year + 1900, tm->tm_mon + 1);
	in(ope, opeName);
	ini_get("OrgCode", v, sizeof v); out(orgCode, OUT_STAT, v);
	ini_get("OrgName", v, sizeof v); out(orgName, OUT_STAT, v);
	ini_get("BankName", v, sizeof v); out(bankName, OUT_STAT, v);
	ini_get("BankAccNO", v, sizeof v); out(bankAccNO, OUT_STAT, v);
	out(staterName, OUT_STAT, ope);
	snprintf(v, sizeof v, "%04d-%02d-%02d", tm->tm_year + 1900, tm->tm_mon + 1, tm->tm_mday);
	out(statDate, OUT_STAT, v);
	if (strlen(ym) != 6) return 1;
	f = fopen(TRADES, "r");
	if (f) {
		while (fgets(line, sizeof line, f)) {
			field(line, 1, cell, sizeof cell);
			if (strcmp(cell, ym) != 0) continue;
			times++;
			field(line, 4, cell, sizeof cell); amt += atof(cell);
			field(line, 5, cell, sizeof cell); card += atof(cell);
			field(line, 6, cell, sizeof cell); cash += atof(cell);
		}
		fclose(f);
	}
	if (tradeTimes) *tradeTimes = times;
	if (amount) *amount = cents(amt);
	if (icCardPay) *icCardPay = cents(card);
	if (cashPay) *cashPay = cents(cash);
	return 0;
}
