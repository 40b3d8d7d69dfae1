/*
 * Stand-in for EESlvMgr.dll, the native solver manager that src/Native.cs calls and that cannot
 * be had here. It is a small C library with three built-in algorithms (Trend, Smooth, Backtest),
 * written from the calls in src/Native.cs; it is built beside the program as libEESlvMgr.dll.so
 * by EESlvMgr.targets. Status calls return 1 for success and 0 for failure.
 */
#include <math.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_NAME 64
#define MAX_SOLVERS 256

enum Kind { PREDICTOR, FILTER, TEST };

typedef struct
{
	const char *name;
	enum Kind kind;
	int minInputs, maxInputs, minOutputs, maxOutputs;
	int minInputLen, maxInputLen, minForecastLen, maxForecastLen;
	int stateLen;                  /* doubles of model state in the model buffer */
} Algorithm;

static const Algorithm algorithms[] =
{
	{ "Trend",    PREDICTOR, 1, 1, 1, 1, 2, 100000, 0, 1000, 6 },
	{ "Smooth",   FILTER,    1, 1, 1, 1, 1, 100000, 0, 0,    1 },
	{ "Backtest", TEST,      1, 1, 1, 1, 1, 100000, 0, -1,   2 },
};

typedef struct
{
	char name[MAX_NAME + 1];
	const Algorithm *algorithm;
} OpenSolver;

static OpenSolver solvers[MAX_SOLVERS];
static int numSolvers = 0;

static const Algorithm *FindAlgorithm(const char *name)
{
	for (size_t i = 0; i < sizeof algorithms / sizeof algorithms[0]; i++)
		if (strcmp(algorithms[i].name, name) == 0)
			return &algorithms[i];
	return NULL;
}

static int FindSolver(const char *name)
{
	if (name == NULL)
		return -1;
	for (int i = 0; i < numSolvers; i++)
		if (strcmp(solvers[i].name, name) == 0)
			return i;
	return -1;
}

static const Algorithm *Solver(const char *name)
{
	int i = FindSolver(name);
	return i < 0 ? NULL : solvers[i].algorithm;
}

static int OpenAs(const char *name, const Algorithm *algorithm)
{
	if (algorithm == NULL || strlen(name) > MAX_NAME)
		return 0;
	if (FindSolver(name) >= 0)
		return 1;
	if (numSolvers == MAX_SOLVERS)
		return 0;
	strcpy(solvers[numSolvers].name, name);
	solvers[numSolvers].algorithm = algorithm;
	numSolvers++;
	return 1;
}

int EEOpenSolver(const char *name)
{
	return name == NULL ? 0 : OpenAs(name, FindAlgorithm(name));
}

int EECloseSolver(const char *name)
{
	int i = FindSolver(name);
	if (i < 0)
		return 0;
	memmove(&solvers[i], &solvers[i + 1], (numSolvers - i - 1) * sizeof solvers[0]);
	numSolvers--;
	return 1;
}

/* The name a solver file opens under: the file's name without folder and extension. */
static int PathName(const char *path, char *name)
{
	const char *start = path;
	for (const char *p = path; *p; p++)
		if (*p == '/' || *p == '\\')
			start = p + 1;
	const char *dot = strrchr(start, '.');
	size_t len = dot != NULL && dot != start ? (size_t)(dot - start) : strlen(start);
	if (len == 0 || len > MAX_NAME)
		return 0;
	memcpy(name, start, len);
	name[len] = 0;
	return 1;
}

int EEOpenSolverPath(const char *path)
{
	char name[MAX_NAME + 1], word[MAX_NAME + 1];
	if (path == NULL || !PathName(path, name))
		return 0;
	FILE *file = fopen(path, "r");
	if (file == NULL)
		return 0;
	int read = fscanf(file, "%64s", word);
	fclose(file);
	return read == 1 ? OpenAs(name, FindAlgorithm(word)) : 0;
}

int EECloseSolverPath(const char *path)
{
	char name[MAX_NAME + 1];
	return path != NULL && PathName(path, name) ? EECloseSolver(name) : 0;
}

int EENumSolvers(void)
{
	return numSolvers;
}

int EEMaxSolverName(void)
{
	return MAX_NAME;
}

/* Writes up to max characters of the name and a terminator. */
int EEGetSolverName(int index, char *name, int max)
{
	if (index < 0 || index >= numSolvers || name == NULL || max < 0)
		return 0;
	snprintf(name, (size_t)max + 1, "%s", solvers[index].name);
	return 1;
}

#define LIMIT(call, field) \
	int call(const char *name) \
	{ \
		const Algorithm *a = Solver(name); \
		return a == NULL ? 0 : a->field; \
	}

LIMIT(EESolverMinNumInputs, minInputs)
LIMIT(EESolverMaxNumInputs, maxInputs)
LIMIT(EESolverMinNumOutputs, minOutputs)
LIMIT(EESolverMaxNumOutputs, maxOutputs)
LIMIT(EESolverMinInputLen, minInputLen)
LIMIT(EESolverMaxInputLen, maxInputLen)
LIMIT(EESolverMinForecastLen, minForecastLen)
LIMIT(EESolverMaxForecastLen, maxForecastLen)

int EESolverMaxBufferLen(const char *name, int numInputs, int inputLen, int numOutputs, int forecastLen)
{
	const Algorithm *a = Solver(name);
	return a == NULL ? 0 : a->stateLen * (int)sizeof(double);
}

int EESolverMaxParamLen(const char *name, int numInputs, int inputLen, int numOutputs, int forecastLen)
{
	return Solver(name) == NULL ? 0 : 128;
}

int EESolverMaxReportLen(const char *name, int numInputs, int inputLen, int numOutputs, int forecastLen)
{
	return Solver(name) == NULL ? 0 : 2048;
}

int EESolverMaxSettingsLen(const char *name, int numInputs, int inputLen, int numOutputs, int forecastLen)
{
	return Solver(name) == NULL ? 0 : 2048;
}

/* Smooth's window from its parameter text: "window=N", N from 1 to 100, or 3 when empty. */
static int Window(const char *param, int *window)
{
	int end = 0;
	if (param[0] == 0)
	{
		*window = 3;
		return 1;
	}
	return sscanf(param, "window=%d%n", window, &end) == 1 && param[end] == 0
		&& *window >= 1 && *window <= 100;
}

/* Trend's line y = a + b*t and residual variance from the sums n, St, Sy, Stt, Sty, Syy. */
static void Line(const double *s, double *a, double *b, double *variance)
{
	double n = s[0], stt = s[3] - s[1] * s[1] / n;
	*b = stt > 0 ? (s[4] - s[1] * s[2] / n) / stt : 0;
	*a = (s[2] - *b * s[1]) / n;
	double sse = s[5] - *a * s[2] - *b * s[4];
	*variance = n > 2 && sse > 0 ? sse / (n - 2) : 0;
}

static int Calculate(int update, const char *name, int numInputs, int inputLen,
	const double *input, int numOutputs, int forecastLen, double *output, double *variance,
	double *dates, int bufLen, unsigned char *buffer, int paramLen, char *param)
{
	const Algorithm *alg = Solver(name);
	if (alg == NULL || numInputs < alg->minInputs || numInputs > alg->maxInputs
		|| numOutputs < alg->minOutputs || numOutputs > alg->maxOutputs
		|| inputLen < alg->minInputLen || inputLen > alg->maxInputLen
		|| forecastLen < alg->minForecastLen
		|| forecastLen > (alg->maxForecastLen > 0 ? alg->maxForecastLen : 0)
		|| bufLen < alg->stateLen * (int)sizeof(double) || paramLen <= 0)
		return 0;

	double state[6] = { 0 };
	if (update)
		memcpy(state, buffer, alg->stateLen * sizeof(double));

	if (alg->kind == PREDICTOR)
	{
		double t0 = state[0], a, b, s2;
		for (int i = 0; i < inputLen; i++)
		{
			double t = t0 + i, y = input[i];
			state[0] += 1;
			state[1] += t;
			state[2] += y;
			state[3] += t * t;
			state[4] += t * y;
			state[5] += y * y;
		}
		Line(state, &a, &b, &s2);
		double n = state[0], mean = state[1] / n, stt = state[3] - state[1] * mean;
		for (int i = 0; i < inputLen + forecastLen; i++)
		{
			double t = t0 + i;
			output[i] = a + b * t;
			variance[i] = i < inputLen ? s2 : s2 * (1 + 1 / n + (t - mean) * (t - mean) / stt);
		}
		snprintf(param, paramLen, "intercept=%.15g;slope=%.15g", a, b);
	}
	else if (alg->kind == FILTER)
	{
		int window;
		if (!Window(param, &window))
			return 0;
		for (int i = 0; i < inputLen; i++)
		{
			int first = i + 1 > window ? i + 1 - window : 0;
			double sum = 0;
			for (int j = first; j <= i; j++)
				sum += input[j];
			output[i] = sum / (i + 1 - first);
			variance[i] = (input[i] - output[i]) * (input[i] - output[i]);
		}
		state[0] = window;
		snprintf(param, paramLen, "window=%d", window);
	}
	else
	{
		int checked = 0;
		for (int i = 0; i < inputLen; i++)
			checked += isfinite(output[i]) != 0;
		if (checked == 0)
			return 0;
		for (int i = 0; i < inputLen; i++)
		{
			variance[i] = isfinite(output[i])
				? (input[i] - output[i]) * (input[i] - output[i]) : INFINITY;
			if (isfinite(output[i]))
				state[1] += variance[i];
		}
		state[0] += checked;
		snprintf(param, paramLen, "count=%.0f;mse=%.15g", state[0], state[1] / state[0]);
	}

	double step = inputLen > 1 ? (dates[inputLen - 1] - dates[0]) / (inputLen - 1) : 1;
	for (int k = inputLen; k < inputLen + forecastLen; k++)
		if (dates[k] == INFINITY)
			dates[k] = dates[inputLen - 1] + (k - inputLen + 1) * step;
	memcpy(buffer, state, alg->stateLen * sizeof(double));
	return 1;
}

int EESolverCalculateForecasts(const char *name, int numInputs, int inputLen, double *input,
	int numOutputs, int forecastLen, double *output, double *variance, double *dates,
	char *seriesNames, int bufLen, unsigned char *buffer, int paramLen, char *param)
{
	return Calculate(0, name, numInputs, inputLen, input, numOutputs, forecastLen, output,
		variance, dates, bufLen, buffer, paramLen, param);
}

int EESolverUpdateForecasts(const char *name, int numInputs, int inputLen, double *input,
	int numOutputs, int forecastLen, double *output, double *variance, double *dates,
	char *seriesNames, int bufLen, unsigned char *buffer, int paramLen, char *param)
{
	return Calculate(1, name, numInputs, inputLen, input, numOutputs, forecastLen, output,
		variance, dates, bufLen, buffer, paramLen, param);
}

/* Appends to a text of at most max characters with its terminator. */
static void Append(char *text, int max, const char *format, ...)
{
	size_t len = strlen(text);
	if (len + 1 >= (size_t)max)
		return;
	va_list args;
	va_start(args, format);
	vsnprintf(text + len, max - len, format, args);
	va_end(args);
}

int EESolverModelReport(const char *name, int reportLen, char *report, int bufLen,
	unsigned char *buffer, int paramLen, unsigned char *params, int pathLen, const char *resPath)
{
	static const char *kinds[] = { "predictor", "filter", "test" };
	const Algorithm *alg = Solver(name);
	if (reportLen <= 0)
		return 0;
	report[0] = 0;
	if (alg == NULL || bufLen < alg->stateLen * (int)sizeof(double))
		return 0;

	double state[6], a, b, s2;
	memcpy(state, buffer, alg->stateLen * sizeof(double));
	Append(report, reportLen, "Solver: %s\nAlgorithm: %s (%s)\n", name, alg->name, kinds[alg->kind]);
	if (alg->kind == PREDICTOR)
	{
		Line(state, &a, &b, &s2);
		Append(report, reportLen, "Rows: %.0f\nIntercept: %.15g\nSlope: %.15g\nResidual variance: %.15g\n",
			state[0], a, b, s2);
	}
	else if (alg->kind == FILTER)
		Append(report, reportLen, "Window: %.0f\n", state[0]);
	else
		Append(report, reportLen, "Rows checked: %.0f\nMean squared error: %.15g\n",
			state[0], state[1] / state[0]);
	Append(report, reportLen, "Parameters: %.*s\n", (int)strnlen((char *)params, paramLen), params);
	return 1;
}

int EESolverSettingsForm(const char *name, int formLen, char *form, int bufLen,
	unsigned char *buffer, int paramLen, unsigned char *params, int pathLen, const char *resPath,
	const char *server)
{
	if (Solver(name) == NULL || formLen <= 0)
		return 0;
	char *formName = strdup(form);
	form[0] = 0;
	Append(form, formLen, "<form name=\"%s\" action=\"%s\">", formName, server ? server : "");
	free(formName);

	const char *text = (const char *)params, *end = text + strnlen(text, paramLen);
	while (text < end)
	{
		const char *pair = memchr(text, ';', end - text);
		const char *next = pair ? pair : end;
		const char *equals = memchr(text, '=', next - text);
		if (equals)
			Append(form, formLen, "<input name=\"%.*s\" value=\"%.*s\">",
				(int)(equals - text), text, (int)(next - equals - 1), equals + 1);
		text = next + 1;
	}
	Append(form, formLen, "</form>");
	return 1;
}
