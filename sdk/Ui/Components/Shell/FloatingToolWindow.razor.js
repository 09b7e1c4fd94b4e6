// Moves a floating tool window by its header and resizes it by its corner, reporting its bounds
// on release and the size of the area it floats over as that changes.
const listening = new Map();

export function listen(element, dotnet) {
    // The area is the positioned box the window floats over.
    const areaOf = () => element.offsetParent || element.parentElement;
    let drag = null;
    let size = null;
    const down = e => {
        const corner = e.target.closest('.floating-tool-window-corner');
        const header = e.target.closest('header');
        if (e.button !== 0 || (!corner && (!header || e.target.closest('button, input, a, [role=tab]')))) return;
        e.preventDefault();
        element.setPointerCapture(e.pointerId);
        drag = {
            resizes: !!corner, x: e.clientX, y: e.clientY,
            left: element.offsetLeft, top: element.offsetTop,
            width: element.offsetWidth, height: element.offsetHeight, moved: false
        };
    };
    const move = e => {
        if (!drag) return;
        const area = areaOf();
        const dx = e.clientX - drag.x, dy = e.clientY - drag.y;
        drag.moved = true;
        if (drag.resizes) {
            element.style.width = Math.max(160, Math.min(area.clientWidth - drag.left, drag.width + dx)) + 'px';
            element.style.height = Math.max(160, Math.min(area.clientHeight - drag.top, drag.height + dy)) + 'px';
        } else {
            element.style.left = Math.max(0, Math.min(area.clientWidth - drag.width, drag.left + dx)) + 'px';
            element.style.top = Math.max(0, Math.min(area.clientHeight - drag.height, drag.top + dy)) + 'px';
        }
    };
    const up = () => {
        const done = drag;
        drag = null;
        if (done && done.moved) {
            dotnet.invokeMethodAsync('Place', element.offsetLeft, element.offsetTop, element.offsetWidth, element.offsetHeight);
        }
    };
    const observer = new ResizeObserver(() => {
        const area = areaOf();
        if (!area) return;
        const now = `${area.clientWidth}x${area.clientHeight}`;
        if (now !== size && area.clientWidth > 0) {
            size = now;
            dotnet.invokeMethodAsync('Measure', area.clientWidth, area.clientHeight);
        }
    });
    if (areaOf()) observer.observe(areaOf());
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
