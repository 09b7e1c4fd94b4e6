// Drags a splitter: sets the controlled element's CSS variable as the pointer moves, reports the
// size on release, and reports the length of the area the splitter stands in as it changes.
const listening = new Map();

export function listen(element, dotnet) {
    const horizontal = () => element.classList.contains('splitter-horizontal');
    let drag = null;
    let length = null;
    const down = e => {
        const target = document.getElementById(element.getAttribute('aria-controls'));
        if (e.button !== 0 || !target) return;
        e.preventDefault();
        element.setPointerCapture(e.pointerId);
        const rect = target.getBoundingClientRect();
        drag = { from: horizontal() ? e.clientX : e.clientY, size: horizontal() ? rect.width : rect.height, target, now: null };
        element.classList.add('splitter-dragging');
    };
    const move = e => {
        if (!drag) return;
        const sign = element.dataset.side === 'end' ? -1 : 1;
        const min = Number(element.getAttribute('aria-valuemin'));
        const max = Number(element.getAttribute('aria-valuemax'));
        const size = drag.size + sign * ((horizontal() ? e.clientX : e.clientY) - drag.from);
        drag.now = Math.round(Math.min(max, Math.max(min, size)));
        drag.target.style.setProperty(element.dataset.variable, drag.now + 'px');
    };
    const up = () => {
        const done = drag;
        drag = null;
        element.classList.remove('splitter-dragging');
        if (done && done.now !== null) dotnet.invokeMethodAsync('Release', done.now);
    };
    const observer = new ResizeObserver(() => {
        const area = element.parentElement;
        if (!area) return;
        const now = Math.round(horizontal() ? area.clientWidth : area.clientHeight);
        if (now !== length && now > 0) {
            length = now;
            dotnet.invokeMethodAsync('Measure', now);
        }
    });
    if (element.parentElement) observer.observe(element.parentElement);
    element.addEventListener('pointerdown', down);
    element.addEventListener('pointermove', move);
    element.addEventListener('pointerup', up);
    element.addEventListener('pointercancel', up);
    listening.set(element, () => {
        observer.disconnect();
        element.removeEventListener('pointerdown', down);
        element.removeEventListener('pointermove', move);
        element.removeEventListener('pointerup', up);
        element.removeEventListener('pointercancel', up);
    });
}

export function release(element) {
    listening.get(element)?.();
    listening.delete(element);
}
